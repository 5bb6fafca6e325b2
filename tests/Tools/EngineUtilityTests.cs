using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MelbeTiaGames.Host;
using MelbeTiaGames.NotNull;
using MelbeTiaGames.NotNull.Tests;
using MelbeTiaGames.Sparklite.UI;
using MelbeTiaGames.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace MelbeTiaGames.Tests.Tools
{
    /// <summary>
    /// Job 44: Engine utilities and small testers: Node, NodeTester, MultistateSprite and its tester,
    /// ZAnimTemplateUser*, the NotNull checks and ReflectionUtility, XMLCommentParser, Trigger, NumericBounds.
    /// </summary>
    public class EngineUtilityTests : ToolsTest
    {
        /// <summary>
        /// A spawned character's NodeTester finds the node it is set to find among the character's nodes, and
        /// its heading turns the character: a pivot node 10 units right of the root swings round to 10 units
        /// up, facing up, while a plain node stays where it is.
        /// </summary>
        [Fact]
        public void NodeTesterFindsItsNodeAndTurnsPivots()
        {
            Node pivot = null;
            Node plain = null;
            GameObject prefab = Objects.Prefab("Character", go =>
            {
                go.AddComponent<Node>();
                pivot = EngineUtilityTests.Child(go, NodeID.Attach0, new Vector3(10f, 0f, 0f)).Set("parentIsPivot", true);
                plain = EngineUtilityTests.Child(go, NodeID.FX0, new Vector3(0f, -5f, 0f));
                go.AddComponent<NodeTester>().Set("faceHeading", 90f).Set("nodeToFind", NodeID.Attach0);
            });

            NodeTester tester = Object.Instantiate(prefab).GetComponent<NodeTester>();
            EngineLoop.RunFrame();

            Node found = tester.Get<Node>("foundNode");
            Assert.Equal(NodeID.Attach0, found.NodeID);
            Assert.NotSame(pivot, found);
            Assert.Same(tester.transform, found.transform.parent);
            Assert.Equal(90f, tester.GetComponent<Node>().FaceHeading);
            Assert.True(Vector3.Distance(new Vector3(0f, 10f, 0f), found.transform.localPosition) < 0.001f);
            Assert.True((Vector2.up - found.FaceDirection).magnitude < 0.001f);
            Assert.Equal(new Vector3(0f, -5f, 0f), tester.GetComponent<Node>().FindNodeByID(NodeID.FX0).transform.localPosition);
            Assert.Throws<KeyNotFoundException>(() => tester.GetComponent<Node>().FindNodeByID(NodeID.FX2));
            Assert.Empty(EngineLoop.Exceptions);
        }

        /// <summary>
        /// The NotNull check's reflection finds exactly the public fields marked NotNull, inherited ones
        /// included, on each of the sample scripts.
        /// </summary>
        [Theory]
        [InlineData(typeof(SimpleNotNull), "RequiredObject")]
        [InlineData(typeof(ManyNotNulls), "RequiredObjectA RequiredObjectB RequiredAnimator")]
        [InlineData(typeof(ChildClassWithNotNulls), "ChildRequiredObject ParentRequiredObject")]
        [InlineData(typeof(SeveralAttributes), "RequiredObject")]
        [InlineData(typeof(NotNullInScene), "RequiredObject")]
        [InlineData(typeof(EmptyScript), "")]
        public void NotNullFieldsAreFound(Type script, string fields)
        {
            List<FieldInfo> found = ReflectionUtility.GetFieldsWithAttributeFromType<NotNullAttribute>(script);

            Assert.Equal(fields.Split(' ', StringSplitOptions.RemoveEmptyEntries).OrderBy(f => f), found.Select(f => f.Name).OrderBy(f => f));
        }

        /// <summary>
        /// The doc comment parser reads a script (CRLF lines) into its comments: the summary and the name and
        /// kind of the class, field (with and without a value), property and method documented, skipping one
        /// inside a block comment.
        /// </summary>
        [Fact]
        public void XmlCommentsAreParsedFromAScript()
        {
            string script = string.Join(
                "\r\n",
                "/// <summary>",
                "/// A crate.",
                "/// </summary>",
                "public class Crate : MonoBehaviour",
                "{",
                "    /// <summary>",
                "    /// How much it holds.",
                "    /// </summary>",
                "    private int capacity = 3;",
                "    /*",
                "    /// <summary>",
                "    /// Hidden.",
                "    /// </summary>",
                "    public int Hidden;",
                "    */",
                "    /// <summary>",
                "    /// Gets the weight.",
                "    /// </summary>",
                "    public float Weight { get; }",
                "    /// <summary>",
                "    /// Opens it.",
                "    /// </summary>",
                "    public void Open(bool force)",
                "    {",
                "    }",
                "    /// <summary>",
                "    /// The label.",
                "    /// </summary>",
                "    protected string label;",
                "}");

            List<XMLComment> comments = new XMLCommentParser().GetXMLDocTagsFromText(script);

            Assert.Equal(
                new[] { "Class Crate A crate.", "Field capacity How much it holds.", "Property Weight Gets the weight.", "Method Open Opens it.", "Field label The label." },
                comments.Select(c => c.DocumentedType + " " + c.ElementName + " " + c.Summary));
        }

        /// <summary>
        /// A trigger filtered on the "Player" tag and set to disable on touch tells its listeners of the
        /// player's entering once (an untagged collider is ignored, a second entry too), and still of the
        /// player's staying and leaving; its collider and itself are then disabled.
        /// </summary>
        [Fact]
        public void TriggerFiltersTagsAndDisablesOnTouch()
        {
            GameObject zone = new GameObject("Zone", typeof(BoxCollider2D));
            Trigger trigger = Trigger.CreateComponent(zone).Set("filterTags", new[] { "Player" }).Set("disableOnTouch", true);
            List<string> heard = new List<string>();
            trigger.EnterEvent.AddListener(c => heard.Add("enter " + c.name));
            trigger.StayEvent.AddListener(c => heard.Add("stay " + c.name));
            trigger.ExitEvent.AddListener(c => heard.Add("exit " + c.name));
            Collider2D hero = new GameObject("Hero", typeof(CircleCollider2D)).GetComponent<Collider2D>();
            hero.gameObject.tag = "Player";
            Collider2D crate = new GameObject("Crate", typeof(CircleCollider2D)).GetComponent<Collider2D>();

            foreach ((string message, Collider2D other) in new[] { ("Enter", crate), ("Enter", hero), ("Enter", hero), ("Stay", hero), ("Stay", crate), ("Exit", hero) })
            {
                typeof(Trigger).GetMethod("OnTrigger" + message + "2D", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(trigger, new object[] { other });
            }

            Assert.Equal(new[] { "enter Hero", "stay Hero", "exit Hero" }, heard);
            Assert.False(zone.GetComponent<BoxCollider2D>().enabled);
            Assert.False(trigger.enabled);
        }

        /// <summary>
        /// Bounds put their limits in order, hold both of them, draw every whole value between them, and equal
        /// bounds of the same kind and limits only.
        /// </summary>
        [Theory]
        [InlineData(2, 5)]
        [InlineData(5, 2)]
        [InlineData(-3, -3)]
        public void BoundsHoldTheirLimits(int first, int second)
        {
            IntBounds bounds = new IntBounds(first, second);
            int min = Math.Min(first, second);
            int max = Math.Max(first, second);
            HashSet<int> drawn = new HashSet<int>();
            for (int i = 0; i < 200; i++)
            {
                drawn.Add(bounds.GetRandomValueWithinBounds(new System.Random(i)));
            }

            Assert.Equal((min, max), (bounds.Min, bounds.Max));
            Assert.True(bounds.IsValueWithinBounds(min) && bounds.IsValueWithinBounds(max));
            Assert.False(bounds.IsValueWithinBounds(min - 1) || bounds.IsValueWithinBounds(max + 1));
            Assert.Equal(Enumerable.Range(min, max - min + 1), drawn.OrderBy(v => v));
            Assert.True(bounds == new IntBounds(second, first));
            Assert.True(bounds != new IntBounds(min, max + 1));
            Assert.False(bounds.Equals(new FloatBounds(min, max)));
            Assert.False(bounds == null);
        }

        /// <summary>
        /// A multistate sprite shows the sprite of the state it goes to and refuses a state it has no sprite
        /// for; an anim template user hands its template's controller to its animator.
        /// </summary>
        [Fact]
        public void MultistateSpriteAndAnimTemplateUserShowTheirArt()
        {
            Sprite[] sprites = Enumerable.Range(0, 3).Select(i => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero)).ToArray();
            GameObject icon = new GameObject("Icon", typeof(Image));
            MultistateSprite multistate = icon.AddComponent<MultistateSprite>().Set("spritePerState", sprites);
            AnimTemplate template = Objects.Asset<AnimTemplate>("Anims").Set("generatedController", new RuntimeAnimatorController());
            GameObject animated = new GameObject("Animated", typeof(Animator));
            animated.AddComponent<ZAnimTemplateUser>().Set("template", template);
            EngineLoop.RunFrame();

            multistate.GoToState(2);

            Assert.Same(sprites[2], icon.GetComponent<Image>().sprite);
            Assert.Throws<ArgumentException>(() => multistate.GoToState(3));
            Assert.Throws<ArgumentException>(() => multistate.GoToState(-1));
            Assert.Same(template.GeneratedController, animated.GetComponent<Animator>().runtimeAnimatorController);
            Assert.Empty(EngineLoop.Exceptions);
        }

        private static Node Child(GameObject parent, NodeID id, Vector3 position)
        {
            GameObject child = new GameObject(id.ToString());
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = position;
            return child.AddComponent<Node>().Set("nodeID", id);
        }
    }
}
