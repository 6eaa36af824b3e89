/*
 * Defines the shared base for project assets, plus static tables and helpers that move assets
 * between files, byte arrays and objects. Loading reads the file and dispatches on the entry type
 * to the matching subclass's Deserialize. For maps it then reads a separate chunks file. Saving
 * creates the file and lets the subclass write itself through Serialize. The three static
 * dictionaries and the switch in Deserialize all cover the same ten types, so a new asset type
 * needs an entry in each.
 */
using System;
using System.IO;
using CraftStudioMasterCommon;
using System.Collections.Generic;

namespace CraftStudioCommon.ProjectData {
	public abstract class Asset {
		public const float GlobalSizeMultiplier						= 1f/16f;
		public const int MaxNodeNameLength							= 50;
		public const ushort NullEntryId								= Project.NullEntryId;

		public static Dictionary<ProjectEntryType, string> AssetTypeDirectories = new Dictionary<ProjectEntryType, string>() {
			{ProjectEntryType.Sprite, "Sprites"},
			{ProjectEntryType.Model, "Models"},
			{ProjectEntryType.ModelAnimation, "ModelAnimations"},
			{ProjectEntryType.Map, "Maps"},
			{ProjectEntryType.TileSet, "TileSets"},
			{ProjectEntryType.Scene, "Scenes"},
			{ProjectEntryType.Script, "Scripts"},
			{ProjectEntryType.Document, "Documents"},
			{ProjectEntryType.Sound, "Sounds"},
			{ProjectEntryType.Font, "Fonts"}
		};

		/// <summary>
		/// Extensions are stored without a leading dot, so a file name needs the dot added.
		/// </summary>
		public static Dictionary<ProjectEntryType, string> AssetTypeExtensions = new Dictionary<ProjectEntryType, string>() {
			{ProjectEntryType.Sprite, "cssprite"},
			{ProjectEntryType.Model, "csmodel"},
			{ProjectEntryType.ModelAnimation, "csmodelanim"},
			{ProjectEntryType.Map, "csmap"},
			{ProjectEntryType.TileSet, "cstileset"},
			{ProjectEntryType.Scene, "csscene"},
			{ProjectEntryType.Script, "csscript"},
			{ProjectEntryType.Document, "csdoc"},
			{ProjectEntryType.Sound, "cssnd"},
			{ProjectEntryType.Font, "csfont"}
		};

		public static Dictionary<Type, ProjectEntryType> AssetTypeMap = new Dictionary<Type, ProjectEntryType>() {
			{typeof(Sprite), ProjectEntryType.Sprite},
			{typeof(Model), ProjectEntryType.Model},
			{typeof(ModelAnimation), ProjectEntryType.ModelAnimation},
			{typeof(Map), ProjectEntryType.Map},
			{typeof(TileSet), ProjectEntryType.TileSet},
			{typeof(Scene), ProjectEntryType.Scene},
			{typeof(Script), ProjectEntryType.Script},
			{typeof(Document), ProjectEntryType.Document},
			{typeof(Sound), ProjectEntryType.Sound},
			{typeof(Font), ProjectEntryType.Font}
		};

		public ushort Id;

		public Asset(ushort _uiId) {
			Id = _uiId;
		}
		
		/// <summary>
		/// File.Create overwrites any existing file at the path, and both flushes run before the
		/// using blocks dispose the writer and stream.
		/// </summary>
		public void SaveToFile(string _strFilepath) {
			using(FileStream writeStream = File.Create(_strFilepath)) {
				using(BinaryWriter writer = new BinaryWriter(writeStream)) {
					Serialize(writer);
					writer.Flush();
					writeStream.Flush();
				}
			}
		}
		
		public static Asset LoadFromFile(ushort _uiId, ProjectEntryType _entryType, string _strAssetPath, bool _bLoadMapChunks = true) {
			Asset asset;
			
			using(FileStream fileStream = File.OpenRead(_strAssetPath)) {
				using(BinaryReader reader = new BinaryReader(fileStream)) {
					// Loads from disk pass false, so Document and Script drop transient state; the
					// byte-array overload defaults to true instead.
					bool bKeepTransientState = false;
					asset = Deserialize(_uiId, _entryType, reader, bKeepTransientState);
				}
			}

			{
				Map assetMap = asset as Map;
				if(_bLoadMapChunks && (assetMap != null)) {
					// The chunk path is the asset path with "chunks" appended directly, so
					// "a.csmap" becomes "a.csmapchunks"; it is read only after the main file is
					// closed.
					assetMap.LoadChunksFromFile(_strAssetPath + "chunks");
				}
			}

			return asset;
		}

		public static Asset Deserialize(ushort _uiId, byte[] _data, bool _bKeepTransientState = true) {
			// The type comes from the first byte, but the stream still starts at offset 0, so the
			// type-specific deserializer sees that byte too; an empty array throws
			// IndexOutOfRangeException here.
			ProjectEntryType assetType = (ProjectEntryType)_data[0];
			using(MemoryStream stream = new MemoryStream(_data)) {
				using(BinaryReader reader = new BinaryReader(stream)) {
					return Deserialize(_uiId, assetType, reader, _bKeepTransientState);
				}
			}
		}

		/// <summary>
		/// Only Document and Script receive the transient-state flag; any other value throws
		/// NotSupportedException.
		/// </summary>
		public static Asset Deserialize(ushort _uiId, ProjectEntryType _entryType, BinaryReader _reader, bool _bKeepTransientState = true) {
			switch(_entryType) {
				case ProjectEntryType.Model:
					return Model.Deserialize(_uiId, _reader);

				case ProjectEntryType.ModelAnimation:
					return ModelAnimation.Deserialize(_uiId, _reader);

				case ProjectEntryType.Map:
					return Map.Deserialize(_uiId, _reader);

				case ProjectEntryType.TileSet:
					return TileSet.Deserialize(_uiId, _reader);

				case ProjectEntryType.Scene:
					return Scene.Deserialize(_uiId, _reader);

				case ProjectEntryType.Document:
					return Document.Deserialize(_uiId, _reader, _bKeepTransientState);

				case ProjectEntryType.Script:
					return Script.Deserialize(_uiId, _reader, _bKeepTransientState);

				case ProjectEntryType.Sound:
					return Sound.Deserialize(_uiId, _reader);

				case ProjectEntryType.Font:
					return Font.Deserialize(_uiId, _reader);

				case ProjectEntryType.Sprite:
					return Sprite.Deserialize(_uiId, _reader);

				default:
					throw(new NotSupportedException());
			}
		}

		public abstract void Serialize(BinaryWriter _writer);
		public abstract void UpdateAssetReferences(Dictionary<ushort, ushort> _aEntryMapping);
	}
}
