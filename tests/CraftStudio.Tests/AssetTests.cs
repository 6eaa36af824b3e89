/*
 * Saves each kind of asset to a temporary folder and reads it back. RoundTrip writes the asset
 * with SaveToFile, and for a map also writes its chunks to a second file, then loads it with
 * Asset.LoadFromFile by id and type. It checks that both copies serialize to the same bytes before
 * handing the loaded copy back for the test's own asserts. Each instance owns one fresh temporary
 * folder, which Dispose deletes with everything in it. One scene test instead builds bytes of an
 * older scene format by hand and reads them with Asset.Deserialize.
 */
using System;
using System.IO;
using CraftStudioCommon;
using CraftStudioCommon.ProjectData;
using CraftStudioCommon.ProjectData.Components;
using Microsoft.Xna.Framework;
using Xunit;
using Font = CraftStudioCommon.ProjectData.Font;

namespace CraftStudio.Tests
{
    // Assets written with SaveToFile and read back with Asset.LoadFromFile, as the server saves and loads projects
    public class AssetTests : IDisposable
    {
        /// <summary>
        /// Created once per instance; xUnit makes a new instance for each test, so tests never
        /// share files.
        /// </summary>
        readonly string mstrDirectory = Directory.CreateTempSubdirectory("CraftStudioAssets").FullName;

        public void Dispose() { Directory.Delete(mstrDirectory, true); }

        T RoundTrip<T>(T _asset, ProjectEntryType _type) where T : Asset
        {
            // The file is named after the entry type, such as Map, so a test can hold one asset
            // per type; a map's chunks go beside it as Mapchunks, the path the map test saves to
            // again.
            string strPath = Path.Combine(mstrDirectory, _type.ToString());
            _asset.SaveToFile(strPath);
            Map map = _asset as Map;
            // A map's chunks are written by a separate call, to a file named after the asset path;
            // the map test's block checks after loading depend on this file.
            if (map != null) map.SaveChunksToFile(strPath + "chunks");

            T loaded = (T)Asset.LoadFromFile(_asset.Id, _type, strPath);
            // Comparing the full serialized bytes covers every field Serialize writes, not only
            // the few each test asserts afterwards.
            Assert.Equal(Bytes(_asset), Bytes(loaded));
            return loaded;
        }

        static byte[] Bytes(Asset _asset)
        {
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                _asset.Serialize(writer);
                return stream.ToArray();
            }
        }

        [Fact]
        public void ModelKeepsItsNodesAndTexture()
        {
            Model model = new Model(3, true);
            // ushort.MaxValue as parent puts the node at the root; as the first node it gets id 0,
            // which the asserts read below.
            model.NodeTree.AddNode(new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Body") { Position = new Vector3(1, 2, 3) });
            model.Texture.SetPixel(1, 1, System.Drawing.Color.Red);
            // A deleted node takes its children with it
            model.NodeTree.AddNode(new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Arm"));
            // Arm took id 1, so Hand, with id 2, is its child; deleting node 1 then leaves only
            // Body, as Assert.Single checks.
            model.NodeTree.AddNode(new ModelNode(model.NodeTree, model.NodeTree.GenerateNextNodeId(), 1, "Hand"));
            model.NodeTree.DeleteNode(1);

            Model loaded = RoundTrip(model, ProjectEntryType.Model);
            Assert.Single(loaded.NodeTree.NodesById);
            Assert.Equal(new Vector3(1, 2, 3), loaded.NodeTree.NodesById[0].Position);
            Assert.Equal(System.Drawing.Color.Red.ToArgb(), loaded.Texture.Image.GetPixel(1, 1).ToArgb());
        }

        [Fact]
        public void ModelAnimationKeepsItsKeyFrames()
        {
            ModelAnimation animation = new ModelAnimation(4) { Duration = 60, HoldLastKeyframe = true };
            ModelNodeAnimation nodeAnimation = new ModelNodeAnimation();
            // Key frames are stored by frame number, so the asserts look them up at 10 and 14.
            nodeAnimation.SetPositionKeyFrame(10, new Vector3(0, 4, 0));
            nodeAnimation.SetOrientationKeyFrame(12, Quaternion.CreateFromAxisAngle(Vector3.Up, 1f));
            nodeAnimation.SetBlockSizeKeyFrame(14, new IntVector3(2, 3, 4));
            animation.NodeAnimationByNodeNames["Body"] = nodeAnimation;

            ModelAnimation loaded = RoundTrip(animation, ProjectEntryType.ModelAnimation);
            Assert.True(loaded.HoldLastKeyframe);
            Assert.Equal(new Vector3(0, 4, 0), loaded.NodeAnimationByNodeNames["Body"].PositionKeyFrames[10].Delta);
            Assert.Equal(new IntVector3(2, 3, 4), loaded.NodeAnimationByNodeNames["Body"].BlockSizeKeyFrames[14].Delta);
        }

        [Fact]
        public void MapKeepsItsBlocksAcrossChunks()
        {
            Map map = new Map(5, true, 7);
            // The corners are not in min/max order, since z goes from 0 to -1; the asserts read
            // both opposite corners, (33, 1, -1) and (30, 0, 0), to show the whole box was filled
            // with block 9 facing West.
            map.SetBlockCuboidAt(new IntVector3(30, 0, 0), new IntVector3(33, 1, -1), 9, BlockOrientation.West);

            Map loaded = RoundTrip(map, ProjectEntryType.Map);
            // The third constructor argument, 7, comes back as the tile set id.
            Assert.Equal(7, loaded.TileSetId);
            Assert.Equal(9, loaded.GetBlockIDAt(new IntVector3(33, 1, -1)));
            Assert.Equal(BlockOrientation.West, loaded.GetBlockOrientationAt(new IntVector3(30, 0, 0)));

            // Fewer chunks saved over the file leave none of the old bytes
            loaded.SetupEmptyChunks();
            // Saving to the same path again must shrink the file to 6 bytes, the length this test
            // expects for a map with no chunks, so the save replaces the old file rather than
            // writing over its start.
            loaded.SaveChunksToFile(Path.Combine(mstrDirectory, "Mapchunks"));
            Assert.Equal(6, new FileInfo(Path.Combine(mstrDirectory, "Mapchunks")).Length);
        }

        [Fact]
        public void TileSetKeepsItsTileSizeAndBlockTypes()
        {
            TileSet tileSet = new TileSet(6, true, 32);
            tileSet.BlockTypes[2].Shape = BlockShape.Slope;
            // The UV layout is set up for the new Slope shape before saving; only the shape and
            // tile size are asserted, and the byte comparison covers the rest.
            tileSet.BlockTypes[2].SetupUVQuads(BlockUVUnwrapMode.Collapsed, new Microsoft.Xna.Framework.Point(32, 0), 32);

            TileSet loaded = RoundTrip(tileSet, ProjectEntryType.TileSet);
            Assert.Equal(32, loaded.TileSize);
            Assert.Equal(BlockShape.Slope, loaded.BlockTypes[2].Shape);
        }

        [Fact]
        public void SceneKeepsItsNodesAndComponents()
        {
            Scene scene = new Scene(7);
            SceneNode node = new SceneNode(scene.NodeTree, scene.NodeTree.GenerateNextNodeId(), ushort.MaxValue, "Camera", true);
            scene.NodeTree.AddNode(node);
            ((ModelRenderer)node.AddComponent(GameObjectComponentType.ModelRenderer)).ModelId = 3;
            node.AddComponent(GameObjectComponentType.Physics);

            Scene loaded = RoundTrip(scene, ProjectEntryType.Scene);
            Component component;
            // The ModelRenderer and the Physics come back under ids 1 and 2, in the order they
            // were added, with model id 3 kept.
            Assert.True(loaded.NodeTree.NodesById[0].TryGetComponentById(1, out component));
            Assert.Equal(3, ((ModelRenderer)component).ModelId);
            Assert.True(loaded.NodeTree.NodesById[0].TryGetComponentById(2, out component) && component is Physics);

            // A node saved in format 3 has no next component id: a new component takes the id after its own
            MemoryStream stream = new MemoryStream();
            // Hand-built bytes: the entry type, then ushorts starting with format 3, where the 0
            // and ushort.MaxValue fit the node id 0 and root parent read below. After them come
            // the name Old, a byte 1, component id 0 as a ushort, the Transform type and nine zero
            // floats.
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((byte)ProjectEntryType.Scene);
            foreach (ushort uiValue in new ushort[] { 3, 1, 1, 0, ushort.MaxValue }) writer.Write(uiValue);
            writer.Write("Old");
            writer.Write((byte)1);
            writer.Write((ushort)0);
            writer.Write((byte)GameObjectComponentType.Transform);
            for (int i = 0; i < 9; i++) writer.Write(0f);
            SceneNode oldNode = ((Scene)Asset.Deserialize(7, stream.ToArray())).NodeTree.NodesById[0];
            // With no stored next id, the next one is taken after the Transform's 0, so the Camera
            // gets 1 while the Transform keeps 0.
            Assert.Equal(1, oldNode.AddComponent(GameObjectComponentType.Camera).ComponentId);
            Assert.True(oldNode.TryGetComponentById(0, out component) && component is Transform);
        }

        [Fact]
        public void TextAssetsKeepTheirContent()
        {
            Script script = new Script(8, true, false);
            script.Content = "function Behavior:Update()\nend\n";
            Assert.Equal(script.Content, RoundTrip(script, ProjectEntryType.Script).Content);

            Document document = new Document(9, true);
            document.Content += "Notes\0p\u0001é";
            Assert.Equal(document.Content, RoundTrip(document, ProjectEntryType.Document).Content);
        }

        [Fact]
        public void SoundAndFontKeepTheirData()
        {
            Sound sound = new Sound(10, true);
            // The raw bytes must come back as they are, zeros included.
            sound.ReplaceRawData(new byte[] { 0x4F, 0x67, 0x67, 0x53, 0, 1 });
            Assert.Equal(sound.RawData, RoundTrip(sound, ProjectEntryType.Sound).RawData);

            Font font = new Font(11, true) { BaseCharacterWidth = 12 };
            // Only the font's base character width is set and checked.
            Assert.Equal(12, RoundTrip(font, ProjectEntryType.Font).BaseCharacterWidth);
        }
    }
}
