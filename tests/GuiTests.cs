using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.GUI;
using DeRail_2D.Components.GUI.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sprites;
using Xunit;

namespace Tests
{
    /// <summary>The GUI library file, GUIBox, anchors, focus and bounds (job 20).</summary>
    public class GuiTests
    {
        /// <summary>Forgets the GUIs and serializer types held in memory, as a fresh start of the program would.</summary>
        private class FreshStart : Serializer
        {
            /// <summary>
            /// Derives from Serializer only to reach SupportedTypes. GUIsByName is private and
            /// static, so it is cleared through reflection. Fonts and delegates are not cleared.
            /// </summary>
            public static void Now()
            {
                GUI.Current = null;
                GUI.GetGUIs().Clear();
                ((IDictionary)typeof(GUI).GetField("GUIsByName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
                SupportedTypes.Clear();
            }
        }

        [Fact]
        public void SaveGUILibrary_WritesGuiXmlThatLoadGUILibraryReadsBack()
        {
            TestGame.Run(() => TestGame.InTempFolder(() =>
            {
                FreshStart.Now();
                // The font and the click delegate are registered under names, so the loaded
                // controls can find them again by those names.
                FontProvider.Add("Arial", TestGame.Game.Content.Load<SpriteFont>("Fonts/Arial"));
                SpriteFont arial = FontProvider.Get("Arial");
                GUIDelegate click = c => { };
                GUIDelegateManager.Add("RoundTrip_Click", click);
                // InFocusName is saved, and after loading it must point InFocus at the Play
                // button.
                GUI menu = new GUI("Menu") { InFocusName = "Play" };
                menu.AddControl(new GUIButton { Name = "Play", Caption = "Play", FontName = "Arial", Position = new Vector2(10, 20), Order = 2, OnClick = click });
                menu.AddControl(new GUILabel { Name = "Title", Caption = "Jump", FontName = "Arial", Anchor = GUIAnchor.TopCenter });
                GUIBox box = new GUIBox { Name = "Box" };
                box.Controls.Add(new GUILabel { Name = "Boxed", Caption = "In a box", FontName = "Arial" });
                // The boxed label must still be found through GetControl on the GUI after loading.
                menu.AddControl(box);
                GUI hud = new GUI("Hud");
                hud.AddControl(new GUITexture { Name = "Panel", TextureName = "grey", AlignToSafeArea = true });
                GUI.AddGUI(hud);
                // Menu is activated, so it must be Current again after loading. Hud is only added.
                GUI.ActivateGUI(menu);

                Serializer.SaveGUILibrary();
                Assert.True(File.Exists("Content/GUI.xml"));
                FreshStart.Now();
                // FreshStart emptied SupportedTypes, so the default control types are registered
                // again before reading.
                Serializer.SetupDefaultTypes();
                Serializer.LoadGUILibrary();

                Assert.Equal(new[] { "Hud", "Menu" }, GUI.GetGUIs().Select(g => g.Name));
                Assert.Equal("Menu", GUI.Current.Name);
                GUIButton play = Assert.IsType<GUIButton>(GUI.Current.GetControl("Play"));
                // OnClick must equal the delegate registered above, found again through its name.
                Assert.Equal(("Play", "Arial", new Vector2(10, 20), 2, click), (play.Caption, play.FontName, play.Position, play.Order, play.OnClick));
                Assert.Same(play, GUI.Current.InFocus);
                Assert.Equal(GUIAnchor.TopCenter, Assert.IsType<GUILabel>(GUI.Current.GetControl("Title")).Anchor);
                Assert.Equal("In a box", Assert.IsType<GUILabel>(GUI.Current.GetControl("Boxed")).Caption);
                // Index 0 is Hud, following the order asserted above.
                GUITexture panel = Assert.IsType<GUITexture>(GUI.GetGUIs()[0].GetControl("Panel"));
                Assert.Equal(("grey", true), (panel.TextureName, panel.AlignToSafeArea));
            }));
        }

        [Fact]
        public void SaveGUILibrary_SavesAGuiWhoseBoxIsInitialized_ItsChildLoadsBackInsideTheBox()
        {
            TestGame.Run(() => TestGame.InTempFolder(() =>
            {
                FreshStart.Now();
                GUI gui = new GUI("Boxes");
                GUIBox box = new GUIBox { Name = "Box", Position = new Vector2(40, 60) };
                box.Controls.Add(new GUITexture { Name = "Boxed", Position = new Vector2(5, 6) });
                gui.AddControl(box);
                GUI.ActivateGUI(gui);
                // The box is initialized before saving, and the save must still write its child
                // inside it.
                gui.Initialize();

                Serializer.SaveGUILibrary();
                FreshStart.Now();
                Serializer.SetupDefaultTypes();
                Serializer.LoadGUILibrary();

                GUI.Current.Initialize();
                GUITexture boxed = Assert.IsType<GUITexture>(GUI.Current.GetControl("Boxed"));
                // The child's draw position is the box's position plus its own: (40 + 5, 60 + 6) =
                // (45, 66).
                Assert.Equal((GUI.Current.GetControl("Box"), new Vector2(45, 66)), (boxed.Parent, boxed.DrawPosition));
            }));
        }

        [Fact]
        public void SetupGUIs_RegistersEachFontUnderItsOwnName()
        {
            TestGame.Run(() =>
            {
                TestGame.LoadGuis();
                Assert.NotNull(FontProvider.Get("Pixels_25"));
                // Each font must report its own key, not the name of another registered font.
                Assert.Equal(("Pixels_25", "Pixels_26"), (FontProvider.GetName(FontProvider.Get("Pixels_25")), FontProvider.GetName(FontProvider.Get("Pixels_26"))));
            });
        }

        [Fact]
        public void GUIBox_AddsItsChildControlsToItsGui()
        {
            TestGame.Run(() =>
            {
                GUI gui = new GUI("BoxHolder");
                GUIBox box = new GUIBox { Name = "Box" };
                GUILabel child = new GUILabel { Name = "Child" };
                box.Controls.Add(child);
                gui.AddControl(box);

                // Initialize is what adds the box's children to the GUI and sets their GUI and
                // Parent.
                gui.Initialize();

                Assert.Same(child, gui.GetControl("Child"));
                Assert.Same(gui, child.GUI);
                Assert.Same(box, child.Parent);
            });
        }

        [Fact]
        public void ChildOfABox_FollowsTheBoxWhenItMoves()
        {
            TestGame.Run(() =>
            {
                GUI gui = new GUI("MovingBox");
                GUIBox box = new GUIBox { Name = "Box", Position = new Vector2(40, 60) };
                GUITexture child = new GUITexture { Name = "Child", Position = new Vector2(5, 6) };
                box.Controls.Add(child);
                gui.AddControl(box);
                gui.Update(new GameTime());
                Assert.Equal(new Vector2(45, 66), child.DrawPosition);

                // No Update runs after the move. DrawPosition and Bounds must follow the box at
                // once: 40 + 100 + 5 = 145.
                box.Position.X += 100;

                Assert.Equal((new Vector2(145, 66), 145), (child.DrawPosition, child.Bounds.X));
            });
        }

        [Fact]
        public void Update_KeepsTheFocusOnItsControl_WhenAControlBeforeItIsShown()
        {
            TestGame.Run(() =>
            {
                GUI gui = new GUI("Focus");
                // The hidden button comes first by Order, and showing it must not pull focus from
                // Shown.
                GUIButton hidden = new GUIButton { Name = "Hidden", Order = 1, Visible = false };
                gui.AddControl(hidden);
                gui.AddControl(new GUIButton { Name = "Shown", Order = 2 });
                gui.Initialize();
                gui.SetFocus("Shown");

                hidden.Visible = true;
                gui.Update(new GameTime());

                Assert.Equal(("Shown", "Shown"), (gui.InFocus.Name, gui.InFocusName));
            });
        }

        [Fact]
        public void LabelBounds_HoldItsTextWhereItIsDrawnOnItsSprite()
        {
            TestGame.Run(() =>
            {
                SpriteFont font = TestGame.Game.Content.Load<SpriteFont>("Fonts/Arial");
                // With a zero sprite offset, the bounds are the position plus the sprite size:
                // (100, 100, 300, 60).
                GUILabel label = new GUILabel(null, new Vector2(100, 100), "Label", new Sprite { SpriteSize = new Vector2(300, 60), Offset = Vector2.Zero }, "Hi", font);

                Assert.Equal(new Rectangle(100, 100, 300, 60), label.Bounds);
            });
        }

        [Fact]
        public void Initialize_LoadsTheSpriteOfAnIdReadBeforeTheSpriteWasThere()
        {
            TestGame.Run(() =>
            {
                // The label takes the ID before the sprite is in the SpriteManager, so Initialize
                // must look it up again.
                Sprite late = new Sprite(7001);
                GUILabel label = new GUILabel { Name = "Late", SpriteID = late.SID };
                TestGame.Game.SpriteManager.AddSprite(late);

                label.Initialize();

                // Removed after Initialize; the label keeps the bounds it already took from the
                // sprite.
                TestGame.Game.SpriteManager.RemoveSprite(late);
                Assert.Equal(new Rectangle(-16, -64, 32, 64), label.Bounds);
            });
        }

        [Fact]
        public void GUIDelegateManager_TakesADelegateUnderASecondName()
        {
            // One delegate under two names: both names give it back, and GetName gives the first.
            GUIDelegate click = c => { };
            string first = "First-" + System.Guid.NewGuid(), second = "Second-" + System.Guid.NewGuid();

            Assert.True(GUIDelegateManager.Add(first, click));
            Assert.True(GUIDelegateManager.Add(second, click));

            Assert.Equal((click, click, first), (GUIDelegateManager.Get(first), GUIDelegateManager.Get(second), GUIDelegateManager.GetName(click)));
        }

        [Theory]
        [InlineData(GUIAnchor.TopLeft, 110, 205)]
        [InlineData(GUIAnchor.TopCenter, 310, 205)]
        [InlineData(GUIAnchor.TopRight, 510, 205)]
        [InlineData(GUIAnchor.MiddleLeft, 110, 355)]
        [InlineData(GUIAnchor.Center, 310, 355)]
        [InlineData(GUIAnchor.MiddleRight, 510, 355)]
        [InlineData(GUIAnchor.BottomLeft, 110, 505)]
        [InlineData(GUIAnchor.BottomCenter, 310, 505)]
        [InlineData(GUIAnchor.BottomRight, 510, 505)]
        public void CalculatePosition_OffsetsTheControlFromItsAnchorInTheViewport(GUIAnchor anchor, float x, float y)
        {
            // Anchor points are x 100, 300, 500 (left, centre, right) and y 200, 350, 500 (top,
            // middle, bottom), each plus the offset. E.g. Center gives (300, 350) + (10, 5) =
            // (310, 355).
            Rectangle viewport = new Rectangle(100, 200, 400, 300);
            Vector2 offset = new Vector2(10, 5), none = Vector2.Zero;

            Assert.Equal(new Vector2(x, y), GUIAnchors.CalculatePosition(ref offset, ref anchor, viewport));
            // With no offset, the result is the anchor point itself.
            Assert.Equal(new Vector2(x - 10, y - 5), GUIAnchors.CalculatePosition(ref none, ref anchor, viewport));
        }
    }
}
