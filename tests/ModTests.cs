using System.Linq;
using Platform;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class HostTest {
  /// <summary>
  /// A static constructor runs once per process, so InitMod runs once however many tests derive
  /// from this class.
  /// </summary>
  static HostTest() {
    new ObmeVo.ObmeVo_Init().InitMod(new Mod());
  }

  /// <summary>
  /// The field initializer runs before the constructor body and registers the item classes again,
  /// so a test that replaced a class starts clean next time.
  /// </summary>
  protected World world = new World("perkDeadEye", "AS_Rifles_Lvl", 50f);

  protected HostTest() {
    Log.Lines.Clear();
    // Without this key the tests expect the English fallback tooltip, until a test sets the key
    // itself.
    Localization.Entries.Remove("wrnInventoryFull");
    PlatformManager.NativePlatform.AchievementManager.Stats.Clear();
  }

  /// <summary>
  /// A scope's stack size is 1, so each filled slot is full and refuses anything else.
  /// </summary>
  protected static void Fill(ItemStack[] slots) {
    for (int i = 0; i < slots.Length; i++) {
      slots[i] = new ItemStack(new ItemValue(World.Scope, 1, 1), 1);
    }
  }

  protected ItemStack[] Inventory => world.Xui.PlayerInventory.Slots;
}

public class LoadTests : HostTest {
  [Fact]
  public void InitModPatchesTheGameAndQuietsStackTraces() {
    Assert.Equal(StackTraceLogType.None, Application.StackTraceLogTypes[LogType.Log]);
    Assert.Equal(StackTraceLogType.None, Application.StackTraceLogTypes[LogType.Warning]);
    // A stack with no recipe is expected to give false, but the stub body by itself would
    // dereference the null recipe.
    Assert.False(new XUiC_RecipeStack().outputStack());
  }
}

public class RepairTests : HostTest {
  string Description(ItemValue item) {
    string value = null;
    new XUiC_ItemInfoWindow { xui = world.Xui, itemClass = item.ItemClass, itemStack = new ItemStack(item, 1) }.GetBindingValue(ref value, "itemdescription");
    return value;
  }

  [Fact]
  public void RepairCostsSkillBasedQualityAndReturnsTheCutMod() {
    // Worked numbers at skill 50: a 300 rifle drops to 230, use goes from 40 to 40 - 25 = 15, and
    // the mod slots shrink from three to two. The cut scope from the last slot lands in the next
    // free inventory slot.
    var stack = world.Repair(world.Rifle(300), 25);
    Assert.True(stack.outputStack());
    Assert.Equal(new[] { 230f, 15f, 2f }, new[] { Inventory[0].itemValue.Quality, Inventory[0].itemValue.UseTimes, Inventory[0].itemValue.Modifications.Length });
    Assert.Equal(World.Scope, Inventory[1].itemValue.type);
    Assert.Contains("Quest event: repaired gunRifle", Log.Lines);
    Assert.Equal(0, stack.amountToRepair);
    Assert.True(stack.originalItem.IsEmpty());
  }

  [Fact]
  public void RepairMenuRefusesBelowQualityOneAndClearsTheFlagOnceAllowed() {
    // At level 10 a quality-100 rifle would fall below 1, so the entry is disabled and the slot
    // flag is set. At 20.5 the flag must be cleared again.
    world.Player.Buffs.CustomVars["AS_Rifles_Lvl"] = 10f;
    var slot = new XUiC_ItemStack { xui = world.Xui, ItemStack = new ItemStack(world.Rifle(100), 1) };
    var entry = new ItemActionEntryRepair(slot) { Enabled = true };
    entry.RefreshEnabled();
    Assert.False(entry.Enabled);
    Assert.True(slot.CustomAttributes.GetBool("RepairDisabled"));
    world.Player.Buffs.CustomVars["AS_Rifles_Lvl"] = 20.5f;
    entry.RefreshEnabled();
    Assert.True(entry.Enabled);
    Assert.False(slot.CustomAttributes.GetBool("RepairDisabled"));
  }

  [Fact]
  public void RefusedRepairSaysWhy() {
    world.Player.Buffs.CustomVars["AS_Rifles_Lvl"] = 0f;
    // A quality-60 rifle has no mod slots. At level 0 it cannot be repaired, and activating the
    // entry logs the refusal tooltip.
    var entry = new ItemActionEntryRepair(new XUiC_ItemStack { xui = world.Xui, ItemStack = new ItemStack(world.Rifle(60), 1) });
    entry.RefreshEnabled();
    entry.OnDisabledActivate();
    Assert.Contains(Log.Lines, l => l.StartsWith("Tooltip: You do not have the required skill to repair this item."));
  }

  [Fact]
  public void DescriptionTellsTheQualityTheRepairWillLeave() {
    world.Player.Buffs.CustomVars["AS_Rifles_Lvl"] = 50.5f;
    // At 50.5 the preview reads 231, one more than at 50. The block's description gets no repair
    // line.
    Assert.Equal("A rifle for hunting at range.\nRepaired quality will be : 231", Description(world.Rifle(300)));
    Assert.Equal("A frame to build with.", Description(new ItemValue(World.WoodFrame, 0, 0)));
  }

  [Theory]
  [InlineData("perkDeadEye", 10f, 0f, 200)]
  [InlineData("perkNotThere", 50f, 0f, 200)]
  [InlineData("miningTool,perkDeadEye", 50f, 10f, 230)]
  [InlineData("miningTool,perkDeadEye", 50f, 90f, 270)]
  public void LossFollowsTheFirstTagWithEnoughSkill(string tags, float rifles, float mining, int expected) {
    // A new World re-registers Gun with the row's tags, replacing the one the field initializer
    // made.
    world = new World(tags, "AS_Rifles_Lvl", rifles);
    world.Player.Buffs.CustomVars["AS_MiningTools_Lvl"] = mining;
    Assert.EndsWith(": " + expected, Description(world.Rifle(300)));
    world.Repair(world.Rifle(300), 1).outputStack();
    Assert.Equal(expected, Inventory[0].itemValue.Quality);
  }

  [Fact]
  public void SomeoneElsesRepairLosesTheFullHundredAndUseStopsAtZero() {
    var stack = world.Repair(world.Rifle(300), 100);
    // Entity 99 is not the player's 171. Quality then drops the full 100 (300 to 200), and 40 -
    // 100 uses are held at 0.
    stack.startingEntityId = 99;
    stack.outputStack();
    Assert.Equal(200, Inventory[0].itemValue.Quality);
    Assert.Equal(0f, Inventory[0].itemValue.UseTimes);
  }

  [Fact]
  public void CutModIsDroppedWhenTheInventoryHasNoRoomForIt() {
    // Only slot 0 is free, so the rifle takes it and the cut scope goes to Dropped.
    Fill(Inventory);
    Inventory[0] = new ItemStack(ItemValue.None.Clone(), 0);
    world.Repair(world.Rifle(300), 1).outputStack();
    Assert.Equal(World.Gun, Inventory[0].itemValue.type);
    Assert.Equal(World.Scope, world.Xui.PlayerInventory.Dropped.Single().itemValue.type);
  }

  [Fact]
  public void FullInventoryHaltsTheRepairAndKeepsTheItem() {
    // With every slot full the repair returns false, marks the stack full and keeps the same
    // original item. Once the localization key exists, the tooltip uses its text.
    Fill(Inventory);
    var rifle = world.Rifle(300);
    var stack = world.Repair(rifle, 1);
    Assert.False(stack.outputStack());
    Assert.True(stack.isInventoryFull);
    Assert.Same(rifle, stack.originalItem);
    Assert.Contains("Tooltip: No room in inventory, crafting has been halted until space is cleared.", Log.Lines);
    Localization.Entries["wrnInventoryFull"] = "Inventory full";
    world.Repair(rifle, 1).outputStack();
    Assert.Contains("Tooltip: Inventory full", Log.Lines);
  }
}

public class CraftTests : HostTest {
  ItemStack[] Grid => world.OutputGrid.GetSlots();

  [Fact]
  public void CraftLandsInTheWorkstationOutput() {
    // Quality 120 goes to grid slot 0, and the grid is marked dirty. Expected order: experience
    // first, then the quest event, then the workbench sound.
    var stack = world.RecipeStack(World.StoneAxe, 120, world.Workstation);
    Assert.True(stack.outputStack());
    Assert.Equal(120, Grid[0].itemValue.Quality);
    Assert.True(world.OutputGrid.IsDirty);
    Assert.Equal(1, PlatformManager.NativePlatform.AchievementManager.Stats[EnumAchievementDataStat.StoneAxeCrafted]);
    Assert.Equal(new[] { "giveExp: meleeToolStoneAxe", "Quest event: crafted 1 meleeToolStoneAxe", "Sound: workbench_craft_complete" }, Log.Lines);
  }

  [Fact]
  public void CraftTopsUpAStackBeforeTakingAnEmptySlot() {
    // Frames stack to 10, and slot 1 holds 3 equal frames (same type, quality and use). The craft
    // tops that slot up to 4 and leaves slot 0 empty.
    Grid[1] = new ItemStack(new ItemValue(World.WoodFrame, 0, 0), 3);
    world.RecipeStack(World.WoodFrame, 0, world.Workstation).outputStack();
    Assert.True(Grid[0].IsEmpty());
    Assert.Equal(4, Grid[1].count);
    Assert.Equal(1, PlatformManager.NativePlatform.AchievementManager.Stats[EnumAchievementDataStat.WoodFrameCrafted]);
  }

  [Fact]
  public void FullOutputFallsBackToTheInventoryThenHalts() {
    // With a full grid the axe falls back to the inventory. Once both are full, the craft returns
    // false with the workstation tooltip.
    Fill(Grid);
    Assert.True(world.RecipeStack(World.StoneAxe, 120, world.Workstation).outputStack());
    Assert.Equal(World.StoneAxe, Inventory[0].itemValue.type);
    Fill(Inventory);
    var stack = world.RecipeStack(World.StoneAxe, 120, world.Workstation);
    Assert.False(stack.outputStack());
    Assert.True(stack.isInventoryFull);
    Assert.Contains("Tooltip: No room in workstation output, crafting has been halted until space is cleared.", Log.Lines);
  }

  [Fact]
  public void BackpackCraftDropsWhatDoesNotFitAndWaitsForAHeldQuestItem() {
    // Slot 0 holds 8 of 10 frames and every other slot is full. Crafting 5 fails while a quest
    // note is held. After the held stack is cleared, 2 top the slot up to 10 and the other 3 are
    // dropped.
    Fill(Inventory);
    Inventory[0] = new ItemStack(new ItemValue(World.WoodFrame, 0, 0), 8);
    var stack = world.RecipeStack(World.WoodFrame, 0, world.Backpack);
    stack.recipe.count = 5;
    world.Xui.dragAndDrop.CurrentStack = new ItemStack(new ItemValue(World.QuestNote, 0, 0), 1);
    Assert.False(stack.outputStack());
    Assert.Equal(8, Inventory[0].count);
    world.Xui.dragAndDrop.CurrentStack = new ItemStack(ItemValue.None.Clone(), 0);
    Assert.True(stack.outputStack());
    Assert.Equal(10, Inventory[0].count);
    Assert.Equal(3, world.Xui.PlayerInventory.Dropped.Single().count);
  }
}
