/*
 * Holds one asset row for a SQLite table keyed by AssetId, with flags derived from the description
 * and the id sign, and a field-by-field copy.
 */
using SQLite;

namespace Briveren.Client.Data.Model
{
	public class Asset
	{
		[PrimaryKey]
		public int AssetId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public bool HasDescription
		{
			get { return !string.IsNullOrEmpty(Description); }
		}

		public bool IsLocal
		{
			// Only negative ids count as local, so zero is not local.
			get { if (AssetId < 0) return true; else return false; }
		}

		public byte AssetTypeId { get; set; }
		public long Odometer { get; set; }
		public int AssetSyncVersion { get; set; }
		public bool IsDeleted { get; set; }

		public Asset Clone()
		{
			// Copies all seven stored properties.
			return new Asset() { AssetId = AssetId, IsDeleted = IsDeleted, Odometer = Odometer, AssetSyncVersion = AssetSyncVersion, AssetTypeId = AssetTypeId, Description = Description, Name = Name };
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
