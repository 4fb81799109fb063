// Hand-written in place of the class Unity generates from the sample's .inputactions asset.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// The sample's player actions on keyboard and mouse: jump (Space), move (W/A/S/D), sprint
/// (Left Shift) and head look (mouse delta). Names ending in _Rebinded may be overridden by saved
/// bindings.
/// </summary>
public class PlayerControls : IInputActionCollection2
{
    private readonly List<InputAction> _actions = new List<InputAction>();

    public PlayerControls()
    {
        InputAction move = new InputAction("MOVE_NotRebinded");
        move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");

        _actions.Add(new InputAction("JUMP_Rebinded", "<Keyboard>/space"));
        _actions.Add(move);
        _actions.Add(new InputAction("SPRINT_Rebinded", "<Keyboard>/leftShift"));
        _actions.Add(new InputAction("HEAD_NotRebinded", "<Mouse>/delta"));
    }

    /// <summary>
    /// The action with this name (any case), or null.
    /// </summary>
    public InputAction FindAction(string actionName)
    {
        return _actions.Find(a => a.name.Equals(actionName, StringComparison.OrdinalIgnoreCase));
    }

    public void Enable()
    {
        foreach (InputAction action in _actions) action.Enable();
    }

    public void Disable()
    {
        foreach (InputAction action in _actions) action.Disable();
    }

    public IEnumerator<InputAction> GetEnumerator() => _actions.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
