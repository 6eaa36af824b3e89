/*
 * Checks that a project built by hand survives Serialize followed by Deserialize. It holds one
 * model folder at the root with a locked model inside, and a trashed script kept only in the trash
 * list. It then reads back names, lock flag, revision text, folder nesting, trash contents, the
 * entry id counter and the game control count.
 */
using System;
using System.IO;
using System.Linq;
using CraftStudioCommon;
using Xunit;

namespace CraftStudio.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void SerializeThenDeserializeKeepsEntriesFoldersAndTrash()
        {
            Project project = new Project(Guid.NewGuid(), true) { Name = "Castle", Description = "Walls" };
            // ushort.MaxValue is the parent id for entries outside any folder; the model below
            // names the folder's id instead.
            ProjectFolderEntry folder = new ProjectFolderEntry(project.GetNextEntryId(), ushort.MaxValue, "Props", ProjectEntryType.Model, false);
            ProjectAssetEntry model = new ProjectAssetEntry(project.GetNextEntryId(), folder.Id, "Barrel", ProjectEntryType.Model, true);
            // The trashed script is added to EntriesById and the trash list but not to any root
            // list, so the Script root list must come back empty.
            ProjectAssetEntry trashed = new ProjectAssetEntry(project.GetNextEntryId(), ushort.MaxValue, "Old", ProjectEntryType.Script, false) { IsTrashed = true };
            // The first revision id is 0, which is why the loaded model is read at Revisions[0].
            model.Revisions[model.GetNextRevisionID()] = "First";
            project.EntriesById[folder.Id] = folder;
            project.EntriesById[model.Id] = model;
            project.EntriesById[trashed.Id] = trashed;
            project.RootEntriesByType[ProjectEntryType.Model].Add(folder);
            folder.Children.Add(model);
            project.TrashedAssetEntries.Add(trashed);

            MemoryStream stream = new MemoryStream();
            project.Serialize(new BinaryWriter(stream));
            stream.Position = 0;
            // The GUID is passed in rather than read from the stream.
            Project loaded = Project.Deserialize(project.GUID, new BinaryReader(stream));

            Assert.Equal("Walls", loaded.Description);
            ProjectFolderEntry loadedFolder = (ProjectFolderEntry)loaded.RootEntriesByType[ProjectEntryType.Model].Single();
            ProjectAssetEntry loadedModel = (ProjectAssetEntry)loadedFolder.Children.Single();
            Assert.Equal(new object[] { "Barrel", true, "First" }, new object[] { loadedModel.Name, loadedModel.IsLocked, loadedModel.Revisions[0] });
            Assert.Equal("Old", loaded.TrashedAssetEntries.Single().Name);
            Assert.Empty(loaded.RootEntriesByType[ProjectEntryType.Script]);
            // Ids 0, 1 and 2 went to the folder, model and trashed entry, so a correctly restored
            // counter hands out 3 next.
            Assert.Equal(3, loaded.GetNextEntryId());
            Assert.Equal(3, loaded.GameControls.Count);
        }
    }
}
