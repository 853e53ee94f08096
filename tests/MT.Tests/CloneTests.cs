using Melvezo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MT.Tests
{
    // List items cloned from one template, as the wardrobe makes its costume items: each clone's DispatcherNodeComponent
    // gets its own view registered (as CostumeItemView.OnSetup does), and a tap on a clone's Collider (Button and
    // InputAssistant, forwarded to the item's node by NodeForwardComponent) reaches that clone's view only.
    [Collection("GameSystem")]
    public class CloneTests
    {
        public class ItemView
        {
            public int Taps;

            /// <summary>
            /// The path names the Collider child of the item each view is registered on, so a view
            /// hears only its own item.
            /// </summary>
            [Handler("./Collider")]
            void Handler(InputAssistant.Clicked msg) { ++Taps; }
        }

        [Fact]
        public void ATapOnAClonedItemReachesTheViewRegisteredOnThatClone()
        {
            // Initialised in the test itself, because this class has no constructor.
            GameSystem.Initialize();
            var template = new GameObject("Item", typeof(RectTransform), typeof(DispatcherNodeComponent));
            new GameObject("Collider", typeof(RectTransform), typeof(Button), typeof(NodeForwardComponent), typeof(InputAssistant))
                .transform.SetParent(template.transform, false);
            var list = new GameObject("List", typeof(RectTransform));
            // Both clones hang under one parent, so each Collider must be found inside its own
            // clone.
            var items = new[] { Object.Instantiate(template, list.transform), Object.Instantiate(template, list.transform) };
            var views = new[] { new ItemView(), new ItemView() };
            // One view for each clone, registered after it is instantiated.
            DispatcherNodeComponent.Register(items[0], views[0]);
            DispatcherNodeComponent.Register(items[1], views[1]);
            try
            {
                // A frame runs before the first tap.
                PlayerLoopStandIn.RunFrame();
                // Invoking onClick stands in for a tap. No pointer reaches the UI headless.
                items[0].transform.Find("Collider").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(1, views[0].Taps);
                Assert.Equal(0, views[1].Taps);

                items[1].transform.Find("Collider").GetComponent<Button>().onClick.Invoke();
                Assert.Equal(1, views[0].Taps);
                Assert.Equal(1, views[1].Taps);
            }
            finally
            {
                // Destroying the list takes the clones with it. The template is not under the
                // list, so it is destroyed separately. This runs in finally so a failed assert
                // does not leave objects for the next test.
                Object.DestroyImmediate(list);
                Object.DestroyImmediate(template);
            }
        }
    }
}
