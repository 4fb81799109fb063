/*
 * Builds a dialog scene with two one-line dialogs, a dialog window, input, a gameplay bridge, NPC
 * interaction, a camera and a player. The tests then check the NPC side. MakeNpc creates an NPC
 * with a child trigger zone that relays enter and exit messages. The NPC also gets a prompt canvas
 * that turns toward the camera and fades its label in while the player is in range. Tests send
 * trigger messages by hand, press E to start the dialog tied to the NPC's initiator, and Space to
 * close it. They then check the runner, the shown text and whether the player may move.
 */
using SOLVERIO.EasyNodeDialogSystem;
using SOLVERIO.EasyNodeDialogSystem.Samples;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityStandIn;
using Xunit;

namespace Norderia.Tests
{
    public class SampleNpcTests : Scene
    {
        private readonly DialogRunner _runner;
        private readonly DialogUi _ui;
        private readonly BoxCollider _player;
        private readonly Transform _camera;

        /// <summary>The sample scene: dialog runner and window, input, bridge, interaction, camera and player.</summary>
        public SampleNpcTests()
        {
            // Each dialog is tied to an initiator name; an NPC whose activator carries Blacksmith
            // or Baker starts the matching line.
            _runner = DialogRunnerFor(DialogDb(new[]
            {
                Dialog("Smith", "Blacksmith", Begin("l"), Say("l", "Need a sword?")),
                Dialog("Bake", "Baker", Begin("l"), Say("l", "Fresh bread!"))
            }));
            _ui = DialogWindowScene();
            new GameObject("DialogInput").AddComponent<DialogLegacyInput>();
            new GameObject("Bridge").AddComponent<DialogRunnerToGameplayBridge>();
            new GameObject("NpcDialogInteraction").AddComponent<NpcDialogInteraction>();
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            // The camera sits along +x from the NPCs at the origin, which is why a prompt facing
            // it should point along Vector3.right.
            cam.transform.position = new Vector3(3f, 0f, 0f);
            _camera = cam.transform;

            var player = new GameObject("Player") { tag = "Player" };
            // The player stays inactive while the controller gets its rigidbody and head
            // transform, so both are set when it starts.
            player.SetActive(false);
            _player = player.AddComponent<BoxCollider>();
            PlayerController controller = player.AddComponent<PlayerController>();
            Set(controller, "rb", player.AddComponent<Rigidbody>());
            Set(controller, "cameraTransform", new GameObject("Head").transform);
            player.SetActive(true);
        }

        private sealed class Npc
        {
            public NPC Body;
            public GameObject Zone;
            public Transform Prompt;
            public TMP_Text Label;
        }

        /// <summary>An NPC with its dialog zone and its prompt canvas, whose label fades with the zone; unwired leaves the prompt's fields empty for it to find them.</summary>
        private Npc MakeNpc(string initiator, bool wired = true)
        {
            var root = new GameObject(initiator);
            root.SetActive(false);
            var npc = new Npc { Zone = new GameObject("Zone"), Prompt = new GameObject("Prompt").transform };
            npc.Zone.transform.SetParent(root.transform, false);
            npc.Zone.AddComponent<BoxCollider>().isTrigger = true;
            var relay = npc.Zone.AddComponent<NpcInteractionTriggerRelay>();
            npc.Prompt.SetParent(npc.Zone.transform, false);
            npc.Prompt.gameObject.AddComponent<Canvas>();
            var prompt = npc.Prompt.gameObject.AddComponent<NpcInteractionPrompt>();
            var label = new GameObject("Label", typeof(RectTransform));
            label.transform.SetParent(npc.Prompt, false);
            npc.Label = label.AddComponent<TMP_Text>();
            NpcInteractionPromptLabelAnimator fader = npc.Prompt.gameObject.AddComponent<NpcInteractionPromptLabelAnimator>();
            // Only the wired case hands over the camera, relay and label; otherwise those fields
            // stay empty.
            if (wired)
            {
                Set(prompt, "_cameraTarget", _camera);
                Set(fader, "_triggerRelay", relay);
                Set(fader, "_promptLabel", label);
            }
            // Set returns the component, so Body holds the NPC with its zone relay already
            // assigned.
            npc.Body = Set(root.AddComponent<NPC>(), "_triggerZone", relay);
            // The DialogActivator is never added by hand, so the NPC brings it along; its
            // initiator picks the dialog that E starts.
            Set(root.GetComponent<DialogActivator>(), "_initiator", initiator);
            root.SetActive(true);
            return npc;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Entering_the_zone_shows_the_prompt_and_E_talks_with_the_player_frozen_until_the_end(bool wired)
        {
            Npc smith = MakeNpc("Blacksmith", wired);
            Frames(1);
            // The label starts fully transparent before any trigger.
            Assert.Equal(0f, smith.Label.color.a);

            Host.SendMessage(smith.Zone, "OnTriggerEnter", _player);
            Frames(40);
            // After 40 frames in range the label has faded to full alpha, and the prompt faces the
            // camera on +x within 0.001.
            Assert.Equal(1f, smith.Label.color.a);
            Assert.True((smith.Prompt.forward - Vector3.right).magnitude < 1e-3f);

            PressKey(Key.E);
            Assert.True(_runner.IsTalking);
            // Starting the talk freezes the player through PlayerState.
            Assert.False(PlayerState.PlayerCanMove);
            Frames(30, 0.1f);
            Assert.Equal("Need a sword?", _ui.Text.text);
            // Holding W for 30 frames during the talk must leave the player at the origin.
            Host.SetKey(Key.W, true);
            Frames(30);
            Host.SetKey(Key.W, false);
            Assert.Equal(Vector3.zero, _player.transform.position);

            // Space closes the one-line dialog and frees the player.
            PressKey(Key.Space);
            Frames(15, 0.1f);
            Assert.False(_runner.IsTalking);
            Assert.True(PlayerState.PlayerCanMove);
        }

        [Fact]
        public void Only_the_player_counts_and_leaving_the_zone_hides_the_prompt_and_disables_E()
        {
            Npc smith = MakeNpc("Blacksmith");
            var crate = new GameObject("Crate").AddComponent<BoxCollider>();
            Frames(1);

            // A collider without the Player tag enters, but the NPC stays out of range and the
            // label stays hidden.
            Host.SendMessage(smith.Zone, "OnTriggerEnter", crate);
            Frames(40);
            Assert.False(smith.Body.PlayerInRange);
            Assert.Equal(0f, smith.Label.color.a);

            Host.SendMessage(smith.Zone, "OnTriggerEnter", _player);
            Frames(40);
            Host.SendMessage(smith.Zone, "OnTriggerExit", _player);
            Frames(40);
            // After the exit the label fades back to 0, and E no longer starts a talk.
            Assert.Equal(0f, smith.Label.color.a);

            PressKey(Key.E);
            Assert.False(_runner.IsTalking);
        }

        [Fact]
        public void The_last_NPC_entered_takes_the_talk_and_leaving_it_drops_focus_even_inside_another_zone()
        {
            Npc smith = MakeNpc("Blacksmith"), baker = MakeNpc("Baker");
            Frames(1);
            Host.SendMessage(smith.Zone, "OnTriggerEnter", _player);
            // The baker's zone is entered last, so the baker takes the talk even though the player
            // is still inside the smith's zone.
            Host.SendMessage(baker.Zone, "OnTriggerEnter", _player);

            PressKey(Key.E);
            Frames(30, 0.1f);
            Assert.Equal("Fresh bread!", _ui.Text.text);
            PressKey(Key.Space);
            Frames(15, 0.1f);

            // Leaving the baker's zone drops focus: the smith still counts the player in range,
            // yet E starts nothing.
            Host.SendMessage(baker.Zone, "OnTriggerExit", _player);
            PressKey(Key.E);
            Assert.True(smith.Body.PlayerInRange);
            Assert.False(_runner.IsTalking);
        }
    }
}
