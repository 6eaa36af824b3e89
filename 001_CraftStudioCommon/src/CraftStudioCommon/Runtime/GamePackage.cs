/*
 * Describes a built game: its title, startup scene, script API version, named controls, and assets
 * keyed by id with their fully qualified names and save order. LoadFromFile reads the header and
 * control list. For each listed asset it then loads the asset's file from a "Data" folder beside
 * the package, at a path built from the id and type, and it sets the next-id counter one past the
 * largest id seen. SaveToFile writes the same header and asset index in OrderedAssetIds order, but
 * does not write the asset files themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CraftStudioCommon.ProjectData;

namespace CraftStudioCommon.Runtime
{
	public class GamePackage
	{
		public const byte CurrentFormatVersion = 2;

		public string Title { get; private set; }
		public ushort StartupSceneId { get; private set; }
		public Dictionary<string, GameControl> Controls { get; private set; }
		public Dictionary<ushort, Asset> Assets { get; private set; }
		public Dictionary<ushort, string> AssetFQNames { get; private set; }    // asset fully qualified names
		public List<ushort> OrderedAssetIds { get; private set; }        // an ordered list of all assets, in the order they are saved
		public ushort ScriptAPIVersion { get; private set; }

		/// <summary>
		/// Starts at 0 for a package built in code; LoadFromFile sets it after reading the assets.
		/// </summary>
		private ushort muiNextAssetId;

		/// <summary>
		/// Returns the current value and then increments it, and refuses once 65535 is reached, so
		/// ushort.MaxValue is never issued as an id.
		/// </summary>
		public ushort GetNextAssetId()
		{
			if (muiNextAssetId < ushort.MaxValue)
				return muiNextAssetId++;

			throw new InvalidOperationException("Maximum asset count has been reached. Can't create new asset.");
		}

		public GamePackage(string _strTitle, ushort _uiStartupSceneId, ushort _uiScriptAPIVersion)
		{
			Title = _strTitle;
			StartupSceneId = _uiStartupSceneId;
			ScriptAPIVersion = _uiScriptAPIVersion;
			Controls = new Dictionary<string, GameControl>();
			Assets = new Dictionary<ushort, Asset>();
			AssetFQNames = new Dictionary<ushort, string>();
			OrderedAssetIds = new List<ushort>();
		}

		public static string GetPathForAsset(ushort _uiAssetId, ProjectEntryType _type)
		{
			// Asset 12 becomes "<type directory>/12.<type extension>".
			return Path.Combine(Asset.AssetTypeDirectories[_type], string.Format("{0}.{1}", _uiAssetId, Asset.AssetTypeExtensions[_type]));
		}

		public static GamePackage LoadFromFile(string _strFilepath)
		{
			GamePackage package;

			string strDirectory = Path.GetDirectoryName(_strFilepath);

			using (FileStream stream = File.OpenRead(_strFilepath))
			{
				BinaryReader reader = new BinaryReader(stream);

				byte uiFormatVersion = reader.ReadByte();
				if (uiFormatVersion > CurrentFormatVersion)
					throw new NotSupportedException("Unsupported format version for game package");

				string strTitle = reader.ReadString();
				ushort uiStartupSceneId = reader.ReadUInt16();
				// Format 1 has no script API version field, so it reads as 0.
				ushort uiScriptAPIVersion = uiFormatVersion > 1 ? reader.ReadUInt16() : (ushort)0;

				package = new GamePackage(strTitle, uiStartupSceneId, uiScriptAPIVersion);

				ushort uiGameControlCount = reader.ReadUInt16();
				for (int i = 0; i < uiGameControlCount; i++)
				{
					GameControl gameControl = GameControl.Deserialize(reader, 2);
					package.Controls[gameControl.Name] = gameControl;
				}

				// Each entry holds an id, a fully qualified name and a type byte, and the type
				// selects both the loader and the file path.
				ushort uiAssetCount = reader.ReadUInt16();
				ushort uiLargestAssetId = 0;

				for (int i = 0; i < uiAssetCount; ++i)
				{
					ushort uiAssetId = reader.ReadUInt16();
					package.OrderedAssetIds.Add(uiAssetId);

					// An empty asset list leaves this at 0, so the next id becomes 1.
					uiLargestAssetId = Math.Max(uiAssetId, uiLargestAssetId); // used to find the next available id for the package

					string strAssetFQName = reader.ReadString();
					ProjectEntryType assetType = (ProjectEntryType)reader.ReadByte();
					string strAssetFilepath = Path.Combine(strDirectory, "Data", GetPathForAsset(uiAssetId, assetType));

					package.Assets[uiAssetId] = Asset.LoadFromFile(uiAssetId, assetType, strAssetFilepath, true);
					package.AssetFQNames[uiAssetId] = strAssetFQName;
				}

				package.muiNextAssetId = (ushort)(uiLargestAssetId + 1);
			}

			return package;
		}

		public void SaveToFile(string _strFilepath)
		{
			// Every asset must appear in OrderedAssetIds, since that list alone drives the write
			// loop below.
			if (OrderedAssetIds.Count != Assets.Count)
				throw new Exception("Not all assets have been ordered");

			using (FileStream stream = File.OpenWrite(_strFilepath))
			{
				BinaryWriter writer = new BinaryWriter(stream);

				writer.Write(CurrentFormatVersion);
				writer.Write(Title);
				writer.Write(StartupSceneId);
				writer.Write(ScriptAPIVersion);

				writer.Write((ushort)Controls.Count);
				foreach (KeyValuePair<string, GameControl> item in Controls)
					item.Value.Serialize(writer);

				// Each ordered id must also have an entry in AssetFQNames, or the lookup below
				// throws.
				writer.Write((ushort)Assets.Count);
				foreach (ushort uiAssetId in OrderedAssetIds)
				{
					Asset asset = Assets[uiAssetId];
					writer.Write(asset.Id);
					writer.Write(AssetFQNames[asset.Id]);
					// The type byte comes from the asset's runtime class, so every asset class
					// needs an entry in AssetTypeMap.
					writer.Write((byte)Asset.AssetTypeMap[asset.GetType()]);
				}
			}
		}

		/// <summary>
		/// Returns false, with _asset null, both when the id is unknown and when the asset is not a
		/// T.
		/// </summary>
		public bool TryGetAsset<T>(ushort _uiAssetId, out T _asset) where T : Asset
		{
			_asset = null;

			Asset asset;
			if (Assets.TryGetValue(_uiAssetId, out asset))
				return (_asset = asset as T) != null;

			return false;
		}
	}
}
