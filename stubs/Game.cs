// Stand-in for the host game: only the types and members that the mod and the example use, with plain host bodies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

public interface IModApi {
  void InitMod(Mod _modInstance);
}

public class Mod {
}

public static class Log {
  public static List<string> Lines = new List<string>();

  public static void Out(string text) {
    Lines.Add(text);
    Console.WriteLine(text);
  }
}

public static class Localization {
  public static Dictionary<string, string> Entries = new Dictionary<string, string>();

  public static bool Exists(string key) => Entries.ContainsKey(key);

  public static string Get(string key) => Entries[key];
}

public class FastTags {
  public HashSet<string> Names;

  public static FastTags Parse(string tags) => new FastTags { Names = new HashSet<string>(tags.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) };
}

public class ItemClass {
  public static Dictionary<int, ItemClass> list = new Dictionary<int, ItemClass>();
  public int Id;
  public string Name;
  public string DescriptionKey;
  public FastTags Tags;
  public int Stacknumber;

  public ItemClass(int id, string name, string tags, int stacknumber = 1) {
    Id = id;
    Name = name;
    DescriptionKey = name + "Desc";
    Tags = FastTags.Parse(tags);
    Stacknumber = stacknumber;
    list[id] = this;
  }

  public bool HasAnyTags(FastTags tags) => Tags.Names.Overlaps(tags.Names);

  public bool IsBlock() => Block.list.ContainsKey(Id);
}

public class ItemClassQuest : ItemClass {
  public ItemClassQuest(int id, string name) : base(id, name, "quest") {
  }
}

public class Block {
  public static Dictionary<int, Block> list = new Dictionary<int, Block>();
  public string DescriptionKey;
}

public class ItemValue {
  public static ItemValue None = new ItemValue();
  public int type;
  public int Quality;
  public float UseTimes;
  public ItemValue[] Modifications = new ItemValue[0];

  public ItemValue() {
  }

  /// <summary>
  /// This stub takes quality from the minimum and ignores the other arguments. The game's
  /// constructor rolls quality between the two bounds.
  /// </summary>
  public ItemValue(int _type, int _minQuality, int _maxQuality, bool _createDefaultModItems = false, string[] _modsToInstall = null, float _modInstallDescendingChance = 1f) {
    type = _type;
    Quality = _minQuality;
    Modifications = new ItemValue[Math.Max(0, Quality / 100)];
  }

  public ItemClass ItemClass => ItemClass.list.TryGetValue(type, out var itemClass) ? itemClass : null;

  public bool HasQuality => Quality > 0;

  public bool IsEmpty() => type == 0;

  public ItemValue Clone() {
    var clone = (ItemValue)MemberwiseClone();
    clone.Modifications = (ItemValue[])Modifications.Clone();
    return clone;
  }

  public override bool Equals(object obj) => obj is ItemValue other && other.type == type && other.Quality == Quality && other.UseTimes == UseTimes;

  public override int GetHashCode() => type;
}

public class ItemStack {
  public ItemValue itemValue;
  public int count;

  public ItemStack(ItemValue _itemValue, int _count) {
    itemValue = _itemValue;
    count = _count;
  }

  public bool IsEmpty() => count < 1 || itemValue.IsEmpty();

  public bool CanStackWith(ItemStack other) => !IsEmpty() && itemValue.Equals(other.itemValue) && count + other.count <= itemValue.ItemClass.Stacknumber;
}

public class Recipe {
  public string name;
  public int itemValueType;
  public int count = 1;
  public string craftingArea;
  public List<ItemStack> ingredients = new List<ItemStack>();

  public string GetName() => name;
}

public class WorkstationData {
  public string CraftCompleteSound;
}

public static class CraftingManager {
  public static Dictionary<string, WorkstationData> Workstations = new Dictionary<string, WorkstationData>();

  public static WorkstationData GetWorkstationData(string craftingArea) => Workstations.TryGetValue(craftingArea, out var data) ? data : null;
}

public class QuestEventManager {
  public static QuestEventManager Current = new QuestEventManager();

  public void RepairedItem(ItemValue itemValue) => Log.Out("Quest event: repaired " + itemValue.ItemClass.Name);

  public void CraftedItem(ItemStack stack) => Log.Out("Quest event: crafted " + stack.count + " " + stack.itemValue.ItemClass.Name);

  public void ScrappedItem(ItemStack stack) => Log.Out("Quest event: scrapped " + stack.count + " " + stack.itemValue.ItemClass.Name);
}

public static class GameManager {
  public static void ShowTooltip(EntityPlayerLocal _player, string _text, string _alertSound = "") => Log.Out("Tooltip: " + _text);
}

public class EntityBuffs {
  public Dictionary<string, float> CustomVars = new Dictionary<string, float>();

  public float GetCustomVar(string name) => CustomVars.TryGetValue(name, out var value) ? value : 0f;
}

public class EntityPlayerLocal {
  public int entityId;
  public EntityBuffs Buffs = new EntityBuffs();
}

public class LocalPlayerUI {
  public EntityPlayerLocal entityPlayer;
}

public class XUiM_PlayerInventory {
  public ItemStack[] Slots;
  public List<ItemStack> Dropped = new List<ItemStack>();

  public XUiM_PlayerInventory(int size) {
    Slots = Enumerable.Range(0, size).Select(i => new ItemStack(ItemValue.None.Clone(), 0)).ToArray();
  }

  public bool AddItemNoPartial(ItemStack stack, bool playCollectSound) {
    for (int i = 0; i < Slots.Length && stack.count > 0; i++) {
      if (Slots[i].IsEmpty()) {
        Slots[i] = new ItemStack(stack.itemValue.Clone(), 0);
      }
      else if (!Slots[i].itemValue.Equals(stack.itemValue)) {
        continue;
      }
      int placed = Math.Min(stack.count, stack.itemValue.ItemClass.Stacknumber - Slots[i].count);
      Slots[i].count += placed;
      stack.count -= placed;
    }
    return stack.count == 0;
  }

  public void DropItem(ItemStack stack) => Dropped.Add(stack);
}

public class XUiC_DragAndDropWindow {
  public ItemStack CurrentStack = new ItemStack(ItemValue.None.Clone(), 0);
}

public class XUi {
  public LocalPlayerUI playerUI = new LocalPlayerUI();
  public XUiC_DragAndDropWindow dragAndDrop = new XUiC_DragAndDropWindow();
  public XUiM_PlayerInventory PlayerInventory;
}

public class XUiWindowGroup {
  public XUiController Controller;
}

public class XUiController {
  public XUi xui;
  public XUiWindowGroup windowGroup;
  public List<XUiController> Children = new List<XUiController>();

  public T GetChildByType<T>() where T : XUiController => Children.OfType<T>().FirstOrDefault();
}

public class XUiC_WorkstationOutputGrid : XUiController {
  ItemStack[] slots;
  public bool IsDirty;

  public XUiC_WorkstationOutputGrid(int size) {
    slots = new XUiM_PlayerInventory(size).Slots;
  }

  public ItemStack[] GetSlots() => slots;

  public void SetSlots(ItemStack[] stacks) => slots = stacks;

  public void UpdateData(ItemStack[] stacks) => slots = stacks;
}

public class CustomAttributes {
  Dictionary<string, bool> values = new Dictionary<string, bool>();

  public void SetBool(string name, bool value) => values[name] = value;

  public bool GetBool(string name) => values.TryGetValue(name, out var value) && value;
}

public class XUiC_ItemStack : XUiController {
  public ItemStack ItemStack;
  public bool StackLock;
  public CustomAttributes CustomAttributes = new CustomAttributes();
}

public class XUiC_RecipeStack : XUiController {
  public Recipe recipe;
  public ItemValue originalItem = ItemValue.None.Clone();
  public ItemValue outputItemValue;
  public int outputQuality;
  public int startingEntityId;
  public int amountToRepair;
  public bool playSound = true;
  public bool isInventoryFull;

  [MethodImpl(MethodImplOptions.NoInlining)]
  public virtual bool outputStack() {
    outputItemValue = new ItemValue(recipe.itemValueType, outputQuality, outputQuality);
    return AddItemToInventory();
  }

  void giveExp(ItemValue itemValue, ItemClass itemClass) => Log.Out("giveExp: " + itemClass.Name);

  bool AddItemToInventory() => xui.PlayerInventory.AddItemNoPartial(new ItemStack(outputItemValue, recipe.count), false);
}

public class ItemActionEntryRepair {
  public XUiController ItemController;
  public bool Enabled;

  public ItemActionEntryRepair(XUiController itemController) {
    ItemController = itemController;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public virtual void RefreshEnabled() {
    Enabled = ((XUiC_ItemStack)ItemController).ItemStack.itemValue.UseTimes > 0f;
  }

  [MethodImpl(MethodImplOptions.NoInlining)]
  public virtual void OnDisabledActivate() {
    Log.Out("Repair entry is disabled");
  }
}

public class XUiC_ItemInfoWindow : XUiController {
  public ItemClass itemClass;
  public ItemStack itemStack;

  [MethodImpl(MethodImplOptions.NoInlining)]
  public virtual bool GetBindingValue(ref string value, string bindingName) {
    value = "";
    return true;
  }
}

namespace Platform {
  public enum EnumAchievementDataStat {
    StoneAxeCrafted,
    WoodFrameCrafted
  }

  public class AchievementManager {
    public Dictionary<EnumAchievementDataStat, int> Stats = new Dictionary<EnumAchievementDataStat, int>();

    public void SetAchievementStat(EnumAchievementDataStat stat, int value) => Stats[stat] = value;
  }

  public class NativePlatform {
    public AchievementManager AchievementManager = new AchievementManager();
  }

  public static class PlatformManager {
    public static NativePlatform NativePlatform = new NativePlatform();
  }
}

namespace Audio {
  public static class Manager {
    public static void PlayInsidePlayerHead(string soundGroupName, int entityId, float delay, bool isUnique) => Log.Out("Sound: " + soundGroupName);
  }
}
