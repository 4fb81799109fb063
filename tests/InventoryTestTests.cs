using NORDERIA.Bootstrap;
using NORDERIA.UI.Inventory;
using UnityEngine;
using Xunit;

namespace Norderia.Tests
{
    /// <summary>Job 19: the InventoryTest scene helper puts the pick into the inventory at Start.</summary>
    public sealed class InventoryTestTests : Scene
    {
        [Fact]
        public void InventoryTest_AddsThePickAtStart()
        {
            AppRoot root = Boot();
            new GameObject("InventoryTest").AddComponent<InventoryTest>();
            Assert.Empty(root.GameState.Current.inventory);

            Frames(1);

            Assert.Equal(new[] { "pick" }, root.GameState.Current.inventory);
        }
    }
}
