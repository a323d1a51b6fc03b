using System;
using System.IO;
using System.Text;
using TableHeader;
using Xunit;

/// <summary>
/// The table archive as the program loads it: the revision named by Resources/attached, split by
/// Encryption and composed by StreamComposer through TableManager.LoadTables.
/// </summary>
public class TableTests
{
	static string SrcPath(string relative)
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!Directory.Exists(Path.Combine(dir.FullName, "src", "StreamingAssets")))
			dir = dir.Parent;
		return Path.Combine(dir.FullName, "src", relative);
	}

	static object KeyOf(TableManager.TableType type)
	{
		switch (type)
		{
		case TableManager.TableType.Relationship: return "1";
		case TableManager.TableType.ItemEffect: return "WindBreak";
		case TableManager.TableType.CommonConfig: return "Stamina_Max";
		case TableManager.TableType.SettingLocalPush: return "TimeraceLocalPushOnOff";
		case TableManager.TableType.ItemDetail_Package: return 701;
		case TableManager.TableType.Store: return 1001;
		case TableManager.TableType.Reward: return 101;
		default: return 1;
		}
	}

	[Fact]
	public void LoadTables_ShippedArchive_YieldsEveryTable()
	{
		Singleton<TableManager>.Instance.Clear();
		string revision = File.ReadAllLines(SrcPath("Resources/attached.txt"))[0].Split(',')[0];
		Singleton<TableManager>.Instance.LoadTables(File.ReadAllBytes(SrcPath("StreamingAssets/" + revision + Encryption.FILE_EXTENTION)));

		for (TableManager.TableType type = 0; type < TableManager.TableType.Max; type++)
			Assert.True(Singleton<TableDataManager>.Instance.Key2Item(type.ToString(), KeyOf(type)) != null, type.ToString());

		TableHeader_Store store = TableManager.GetData<TableHeader_Store>(TableManager.TableType.Store, 2102);
		Assert.Equal(102, store.ItemTableID);
		Assert.Equal(3000, store.Chip);

		// The package row is the ItemBase row: its base columns come from the ItemBase table.
		TableHeader_ItemDetail_Package package = TableManager.GetData<TableHeader_ItemDetail_Package>(TableManager.TableType.ItemDetail_Package, 701);
		Assert.Same(package, TableManager.GetData<TableHeader_ItemBase>(TableManager.TableType.ItemBase, 701));
		Assert.Equal(Enum_ItemType.Package, package.ItemType);
	}

	static void Compose(string cells)
	{
		Singleton<TableManager>.Instance.Clear();
		StreamComposer.Compose("StoreCategory", new MemoryStream(Encoding.UTF8.GetBytes(cells)));
	}

	[Fact]
	public void Compose_EnumCellWithUnknownName_Throws()
	{
		Assert.Throws<InvalidCastException>(() => Compose("1;Chip;2;Toys;"));
	}

	[Fact]
	public void Compose_NumberCellThatDoesNotParse_Throws()
	{
		Assert.Throws<InvalidOperationException>(() => Compose("1;Chip;two;Cash;"));
	}
}
