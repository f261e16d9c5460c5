/*
 * Drives DeRailContentManager through its static definition and texture registries, and each test
 * calls LoadDefinitions before adding its own definitions. The flow checked is this: definitions
 * map a name or an id to a content path, requirement lists name what a level needs, and
 * ProcessRequirements loads what a list names and unloads textures the list does not name. Tests
 * that write files run inside TestGame.InTempFolder as well as TestGame.Run.
 */
using System;
using System.Collections.Generic;
using DeRail_2D.Components.Content;
using DeRail_2D.Components.Content.Textures;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests
{
    /// <summary>DeRailContentManager's texture definitions and requirement lists (job 21).</summary>
    public class ContentTests
    {
        private static ContentRequirement Texture(string name)
        {
            return new ContentRequirement(ContentRequirementType.Texture, name);
        }

        [Fact]
        public void ProcessRequirements_LoadsTheTexturesRequiredByNameOrId_KeepsThemNextTime_AndUnloadsTheRest()
        {
            TestGame.Run(() =>
            {
                DeRailContentManager.LoadDefinitions();
                DeRailContentManager.AddDefinition(new DeRailTextureDefinition(12, "ById", "GUI/grey"));
                // Created straight from a Texture2D with no definition, so no requirement list
                // names it and the first ProcessRequirements has to drop it.
                new DeRailTexture("Stale", new Texture2D(TestGame.Game.GraphicsDevice, 1, 1));
                List<ContentRequirement> level = new List<ContentRequirement> { Texture("grey"), new ContentRequirement(ContentRequirementType.Texture, 12) };

                DeRailContentManager.ProcessRequirements(level);
                // Running the same list twice checks that textures already loaded survive a
                // repeated pass.
                DeRailContentManager.ProcessRequirements(level);
                Assert.NotNull(DeRailTexture.GetTexture2D("grey"));
                Assert.True(DeRailTexture.TextureExists(12));
                Assert.False(DeRailTexture.TextureExists("Stale"));

                // An empty list unloads every texture, including the ones the previous list
                // required.
                DeRailContentManager.ProcessRequirements(new List<ContentRequirement>());
                Assert.False(DeRailTexture.TextureExists("grey"));
                // Assert.Throws matches the exact type, so the manager must throw Exception itself
                // and not a subclass.
                Assert.Throws<Exception>(() => DeRailContentManager.ProcessRequirements(new List<ContentRequirement> { Texture("Undefined") }));
            });
        }

        /// <summary>
        /// With (7, "Added") already defined, row 1 reuses id 7 under a new name, row 2 reuses the
        /// name "Added", and row 3 gives an empty name; each must be refused.
        /// </summary>
        [Theory]
        [InlineData(7, "Other")]
        [InlineData(-1, "Added")]
        [InlineData(-1, "")]
        public void AddDefinition_RefusesATakenIdOrNameAndANamelessDefinition(int tid, string name)
        {
            TestGame.Run(() =>
            {
                DeRailContentManager.LoadDefinitions();
                DeRailContentManager.AddDefinition(new DeRailTextureDefinition(7, "Added", "GUI/grey"));

                Assert.Throws<Exception>(() => DeRailContentManager.AddDefinition(new DeRailTextureDefinition(tid, name, "GUI/grey")));
            });
        }

        [Fact]
        public void SaveDefinitions_KeepsAddedDefinitionsForTheNextLoad()
        {
            TestGame.Run(() => TestGame.InTempFolder(() =>
            {
                DeRailContentManager.LoadDefinitions();
                // Uses the constructor that takes no id.
                DeRailContentManager.AddDefinition(new DeRailTextureDefinition("Saved", "GUI/grey"));

                DeRailContentManager.SaveDefinitions();
                DeRailContentManager.LoadDefinitions();

                DeRailContentManager.ProcessRequirements(new List<ContentRequirement> { Texture("Saved"), Texture("grey") });
                Assert.True(DeRailTexture.TextureExists("Saved"));
                // Leaves no texture loaded, as the first test's empty pass does.
                DeRailContentManager.ProcessRequirements(new List<ContentRequirement>());
            }));
        }

        [Fact]
        public void SaveRequirements_ThenLoadRequirements_GivesBackTheList()
        {
            TestGame.Run(() => TestGame.InTempFolder(() =>
            {
                // Mixes a name, an id and a NONE entry. Assert.Equal compares the lists element by
                // element in order, so each loaded requirement must equal the saved one.
                List<ContentRequirement> requirements = new List<ContentRequirement>
                {
                    Texture("grey"), new ContentRequirement(ContentRequirementType.Texture, 3), new ContentRequirement(ContentRequirementType.NONE, "Nothing")
                };

                Assert.True(DeRailContentManager.SaveRequirements(requirements, "Level1"));

                Assert.Equal(requirements, DeRailContentManager.LoadRequirements("Level1"));
                // A level name that was never saved throws instead of returning an empty list.
                Assert.Throws<Exception>(() => DeRailContentManager.LoadRequirements("Missing"));
            }));
        }
    }
}
