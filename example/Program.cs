// The host's part: builds a small world from the stand-in, loads the mod as the game would and plays a player's actions.
using System;
using System.Globalization;
using System.Linq;
using Platform;

/// <summary>
/// Builds the host state for the example and tests. The constructor writes item classes, a block,
/// text entries and a workbench into static tables by key, so a later World overwrites them. The
/// instance fields give each World its own player, inventory, window groups and output grid.
/// </summary>
public class World {
  /// <summary>
  /// Item type ids, used as keys in ItemClass.list; WoodFrame alone also gets a Block.list entry,
  /// which makes it the block here.
  /// </summary>
  public const int Gun = 1, Scope = 2, StoneAxe = 3, WoodFrame = 4, QuestNote = 5;
  public EntityPlayerLocal Player = new EntityPlayerLocal { entityId = 171 };
  public XUi Xui = new XUi { PlayerInventory = new XUiM_PlayerInventory(3) };
  public XUiWindowGroup Backpack = new XUiWindowGroup { Controller = new XUiController() };
  public XUiWindowGroup Workstation = new XUiWindowGroup { Controller = new XUiController() };
  public XUiC_WorkstationOutputGrid OutputGrid = new XUiC_WorkstationOutputGrid(2);

  /// <summary>
  /// tag is a comma-separated tag list for the rifle class, and level is stored under the cvar name
  /// on the player's buffs. The rifle's description key is its name plus Desc, which the entry
  /// below supplies.
  /// </summary>
  public World(string tag, string cvar, float level) {
    new ItemClass(Gun, "gunRifle", tag);
    new ItemClass(Scope, "modGunScopeSmall", "mod");
    new ItemClass(StoneAxe, "meleeToolStoneAxe", "miningTool");
    new ItemClass(WoodFrame, "woodFrameBlockVariantHelper", "block", 10);
    new ItemClassQuest(QuestNote, "questNote");
    Block.list[WoodFrame] = new Block { DescriptionKey = "woodFrameBlockDesc" };
    Localization.Entries["gunRifleDesc"] = "A rifle for hunting at range.";
    Localization.Entries["woodFrameBlockDesc"] = "A frame to build with.";
    CraftingManager.Workstations["workbench"] = new WorkstationData { CraftCompleteSound = "workbench_craft_complete" };
    Player.Buffs.CustomVars[cvar] = level;
    Xui.playerUI.entityPlayer = Player;
    // Adding the grid as a child lets a type lookup through Workstation.Controller find it.
    Workstation.Controller.Children.Add(OutputGrid);
  }

  /// <summary>
  /// Quality sets both bounds, and the host gives one mod slot per whole hundred. So 300 gives
  /// three slots with the scope in the last, while under 100 gives no slot and no scope.
  /// </summary>
  public ItemValue Rifle(int quality) {
    var item = new ItemValue(Gun, quality, quality) { UseTimes = 40f };
    if (item.Modifications.Length > 0) {
      item.Modifications[item.Modifications.Length - 1] = new ItemValue(Scope, 1, 1);
    }
    return item;
  }

  public XUiC_RecipeStack RecipeStack(int type, int quality, XUiWindowGroup group) {
    // Only the Workstation group gets the workbench crafting area, whose registered data holds the
    // craft-complete sound; a Backpack recipe has none.
    var recipe = new Recipe { name = ItemClass.list[type].Name, itemValueType = type, craftingArea = group == Workstation ? "workbench" : null };
    return new XUiC_RecipeStack { xui = Xui, windowGroup = group, recipe = recipe, outputQuality = quality, startingEntityId = Player.entityId };
  }

  /// <summary>
  /// Builds a Gun recipe in the Backpack at quality 0; originalItem is the item to repair and
  /// amount the use to remove.
  /// </summary>
  public XUiC_RecipeStack Repair(ItemValue item, int amount) {
    var stack = RecipeStack(Gun, 0, Backpack);
    stack.originalItem = item;
    stack.amountToRepair = amount;
    return stack;
  }

  public static string Describe(ItemStack stack) {
    var item = stack.itemValue;
    return stack.count + " x " + item.ItemClass.Name + " (quality " + item.Quality + ", use " + item.UseTimes + ", mod slots " + item.Modifications.Length + ")";
  }
}

public static class Program {
  public static void Main(string[] args) {
    // Optional positional arguments: tag, cvar name, skill level, rifle quality. The level parses
    // with the invariant culture and the quality with the current one.
    string tag = args.Length > 0 ? args[0] : "perkDeadEye";
    string cvar = args.Length > 1 ? args[1] : "AS_Rifles_Lvl";
    float level = args.Length > 2 ? float.Parse(args[2], CultureInfo.InvariantCulture) : 50f;
    int quality = args.Length > 3 ? int.Parse(args[3]) : 300;
    var world = new World(tag, cvar, level);
    new ObmeVo.ObmeVo_Init().InitMod(new Mod());

    var rifle = world.Rifle(quality);
    Console.WriteLine("Item: " + World.Describe(new ItemStack(rifle, 1)) + ", tag " + tag + ", " + cvar + " = " + level);
    var info = new XUiC_ItemInfoWindow { xui = world.Xui, itemClass = rifle.ItemClass, itemStack = new ItemStack(rifle, 1) };
    string description = null;
    info.GetBindingValue(ref description, "itemdescription");
    // Newlines are shown as " | " so the description stays on one console line.
    Console.WriteLine("Description: " + description.Replace("\n", " | "));

    var entry = new ItemActionEntryRepair(new XUiC_ItemStack { xui = world.Xui, ItemStack = new ItemStack(rifle, 1) });
    // A disabled entry is still activated so its refusal message is printed; otherwise a 25-use
    // repair runs.
    entry.RefreshEnabled();
    Console.WriteLine("Repair entry enabled: " + entry.Enabled);
    if (!entry.Enabled) {
      entry.OnDisabledActivate();
    }
    else {
      bool repaired = world.Repair(rifle, 25).outputStack();
      Console.WriteLine("Repair returned " + repaired);
    }

    // The loops below show where the axe and any cut mod ended up, then the achievement stats.
    bool crafted = world.RecipeStack(World.StoneAxe, 120, world.Workstation).outputStack();
    Console.WriteLine("Craft returned " + crafted);
    foreach (var stack in world.Xui.PlayerInventory.Slots.Where(s => !s.IsEmpty())) {
      Console.WriteLine("Inventory: " + World.Describe(stack));
    }
    foreach (var stack in world.Xui.PlayerInventory.Dropped) {
      Console.WriteLine("Dropped: " + World.Describe(stack));
    }
    foreach (var stack in world.OutputGrid.GetSlots().Where(s => !s.IsEmpty())) {
      Console.WriteLine("Workstation output: " + World.Describe(stack));
    }
    foreach (var stat in PlatformManager.NativePlatform.AchievementManager.Stats) {
      Console.WriteLine("Achievement stat: " + stat.Key + " = " + stat.Value);
    }
  }
}
