/*
 * Harmony patches that make repairing an item cost quality, and the size of that cost depends on
 * the player's skill custom variables. InitMod applies every patch in the assembly when the mod
 * loads. The recipe-stack prefix replaces the whole output step. A fresh craft goes to a
 * workstation output grid if one exists, and otherwise to the inventory. A repair loses the
 * quality computed by QualityDegradationHelper and may give up its last mod slot. The
 * repair-action patches keep a "RepairDisabled" flag in the item stack's custom attributes, and
 * the info-window postfix shows the predicted quality after repair.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using HarmonyLib;

public class ObmeVo {

  public class ObmeVo_Init : IModApi {

    public void InitMod(Mod _modInstance) {
      Log.Out(" Loading Patch: " + GetType().ToString());
      // Turns off stack traces for ordinary log and warning messages across the whole application,
      // not just for this mod.
      Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
      Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);
      var harmony = new Harmony(GetType().ToString());
      // PatchAll applies every class in this assembly that carries a HarmonyPatch attribute, so
      // all four patch classes below take effect here.
      harmony.PatchAll(Assembly.GetExecutingAssembly());
    }
  }

  [HarmonyPatch(typeof(XUiC_RecipeStack))]
  [HarmonyPatch("outputStack")]
  class PatchXUiC_RecipeStackoutputStack {
    /// <summary>
    /// Returning false skips the original outputStack, and __result becomes its return value.
    /// Parameters with three leading underscores are the instance's private fields passed by ref,
    /// so assigning to them changes the instance.
    /// </summary>
    static bool Prefix(XUiC_RecipeStack __instance, ref bool __result, ref Recipe ___recipe, ref ItemValue ___originalItem, ref ItemValue ___outputItemValue, ref int ___outputQuality, ref int ___startingEntityId, ref int ___amountToRepair, ref bool ___playSound, ref bool ___isInventoryFull) {
      if (___recipe == null) { __result = false; return false; }
      EntityPlayerLocal entityPlayer = __instance.xui.playerUI.entityPlayer;
      if (entityPlayer == null) { __result = false; return false; }
      ItemValue modItemValue = null;
      // An absent or None original item means a fresh craft; otherwise the item is being repaired.
      if (___originalItem == null || ___originalItem.Equals(ItemValue.None)) {
        // Minimum and maximum quality are both outputQuality, so the crafted quality is exactly
        // that value.
        ___outputItemValue = new ItemValue(___recipe.itemValueType, ___outputQuality, ___outputQuality, false, null, 1f);
        ItemClass itemClass = ___outputItemValue.ItemClass;
        if (___outputItemValue == null) { __result = false; return false; }
        if (itemClass == null) { __result = false; return false; }
        // Experience is granted only when the local player started this craft; giveExp is private,
        // so it is called through reflection.
        if (entityPlayer.entityId == ___startingEntityId) {
          var method = HarmonyLib.AccessTools.Method(typeof(XUiC_RecipeStack), "giveExp");
          method.Invoke(__instance, new object[] { ___outputItemValue, itemClass });
        }
        if (___recipe.GetName().Equals("meleeToolStoneAxe")) {
          Platform.PlatformManager.NativePlatform.AchievementManager.SetAchievementStat(Platform.EnumAchievementDataStat.StoneAxeCrafted, 1);
        }
        else if (___recipe.GetName().Equals("woodFrameBlockVariantHelper")) {
          Platform.PlatformManager.NativePlatform.AchievementManager.SetAchievementStat(Platform.EnumAchievementDataStat.WoodFrameCrafted, 1);
        }
      }
      else if (___amountToRepair > 0) {
				ItemValue itemValue = ___originalItem.Clone();
				// UseTimes is the accumulated wear; it is clamped at zero, so UseTimes 30 with
				// amountToRepair 50 gives 0, not -20.
				itemValue.UseTimes -= ___amountToRepair;
				if (itemValue.UseTimes < 0f)
				{
					itemValue.UseTimes = 0f;
        }
        ___outputItemValue = itemValue.Clone();

        //XXXXX MOD XXXXX
        float qaulityLossFactor = 100f;
        // When another entity started the repair, the loss stays at the default of 100.
        if (entityPlayer.entityId == ___startingEntityId) {
          qaulityLossFactor = QualityDegradationHelper.CalculateQualityLoss(itemValue, entityPlayer);
        }
        // The float loss is truncated by the cast; for example quality 250 with a loss of 85 gives
        // 165.
        ___outputItemValue.Quality -= (int)qaulityLossFactor;
        //XXXXX MOD XXXXX

        ItemValue itemValue2 = new ItemValue(___outputItemValue.type, ___outputItemValue.Quality, ___outputItemValue.Quality, false, null, 1f);
        // If the lower quality has fewer slots, only the last slot is removed. Any mod in it is
        // cloned into modItemValue and returned to the player at the end.
        if (itemValue2.Modifications.Length < ___outputItemValue.Modifications.Length) {
          if (___outputItemValue.Modifications[___outputItemValue.Modifications.Length - 1] != null) {
            modItemValue = ___outputItemValue.Modifications[___outputItemValue.Modifications.Length - 1].Clone();
          }
          ItemValue[] mods = ___outputItemValue.Modifications;
          Array.Resize(ref mods, ___outputItemValue.Modifications.Length - 1);
          ___outputItemValue.Modifications = mods;
				}

				QuestEventManager.Current.RepairedItem(___outputItemValue);
				___amountToRepair = 0;
      }

      // windowGroup is a non-public field of XUiController, so it is read through reflection.
      XUiWindowGroup xuiWindowGroup = HarmonyLib.AccessTools.Field(typeof(XUiController), "windowGroup").GetValue(__instance) as XUiWindowGroup;

      XUiC_WorkstationOutputGrid outputGrid = xuiWindowGroup.Controller.GetChildByType<XUiC_WorkstationOutputGrid>();

      // The output grid is used only for fresh crafts; repairs always take the inventory branch.
      if ((outputGrid != null) && ((___originalItem == null) || ___originalItem.Equals(ItemValue.None)))
      {
          ItemStack itemStack2 = new ItemStack(___outputItemValue, ___recipe.count);
          ItemStack[] slots = outputGrid.GetSlots();
          bool placed = false;
          // The first pass merges into a stack that can take the output, and only if none can does
          // the second pass use an empty slot, so existing stacks fill before new slots are taken.
          for (int l = 0; l < slots.Length; l++)
          {
              if (slots[l].CanStackWith(itemStack2))
              {
                  slots[l].count += ___recipe.count;
                  placed = true;
                  break;
              }
          }
          if (!placed)
          {
              for (int m = 0; m < slots.Length; m++)
              {
                  if (slots[m].IsEmpty())
                  {
                      slots[m] = itemStack2;
                      placed = true;
                      break;
                  }
              }
          }

          if (placed)
          {
              // The edited array is written back and the grid marked dirty so the displayed slots
              // refresh.
              outputGrid.SetSlots(slots);
              outputGrid.UpdateData(slots);
              outputGrid.IsDirty = true;
              QuestEventManager.Current.CraftedItem(itemStack2);
              if (___playSound)
              {
                  // Recipes tied to a crafting area play that workstation's completion sound;
                  // others play the generic sound.
                  if (___recipe.craftingArea != null)
                  {
                      WorkstationData workstationData = CraftingManager.GetWorkstationData(___recipe.craftingArea);
                      if (workstationData != null)
                      {
                          Audio.Manager.PlayInsidePlayerHead(workstationData.CraftCompleteSound, -1, 0f, false);
                      }
                  }
                  else
                  {
                      Audio.Manager.PlayInsidePlayerHead("craft_complete_item", -1, 0f, false);
                  }
              }
          }
          else
          {
              // With the grid full, the private AddItemToInventory is tried through reflection,
              // and only an explicit false result halts crafting.
              MethodInfo method = HarmonyLib.AccessTools.Method(typeof(XUiC_RecipeStack), "AddItemToInventory");
              if ((method.Invoke(__instance, new object[0]) as bool?) == false)
              {
                  // Setting isInventoryFull halts crafting and also keeps originalItem from being
                  // cleared below.
                  ___isInventoryFull = true;
                  string tooltip = "No room in workstation output, crafting has been halted until space is cleared.";
                  if (Localization.Exists("wrnWorkstationOutputFull"))
                  {
                      tooltip = Localization.Get("wrnWorkstationOutputFull");
                  }
                  GameManager.ShowTooltip(entityPlayer, tooltip);
                  Audio.Manager.PlayInsidePlayerHead("ui_denied", -1, 0f, false);
                  __result = false;
                  return false;
              }
          }
      }
      else 
      {
        // While the player is dragging a quest item, the output is refused without marking the
        // inventory full.
        if (!__instance.xui.dragAndDrop.CurrentStack.IsEmpty() && __instance.xui.dragAndDrop.CurrentStack.itemValue.ItemClass is ItemClassQuest)
        {
            __result = false;
            return false;
        }
        else
        {
            ItemStack itemStack = new ItemStack(___outputItemValue, ___recipe.count);
            if (!__instance.xui.PlayerInventory.AddItemNoPartial(itemStack, false))
            {
                // A changed count means part of the stack was added; the rest is dropped at the
                // player, the craft counts as done, and the method returns at once.
                if (itemStack.count != ___recipe.count)
                {
                    __instance.xui.PlayerInventory.DropItem(itemStack);
                    QuestEventManager.Current.CraftedItem(itemStack);
                    __result = true;
                    return false;
                }

                ___isInventoryFull = true;
                string tooltip2 = "No room in inventory, crafting has been halted until space is cleared.";
                if (Localization.Exists("wrnInventoryFull"))
                {
                    tooltip2 = Localization.Get("wrnInventoryFull");
                }
                GameManager.ShowTooltip(entityPlayer, tooltip2);
                Audio.Manager.PlayInsidePlayerHead("ui_denied", -1, 0f, false);
                __result = false;
                return false;
            }
            else
            {
                // A repaired item reports its first ingredient as scrapped, if the recipe has one.
                // A fresh craft reports recipe.count minus what stayed in itemStack, so 5 crafted
                // with 0 left over reports 5.
                if ((___originalItem != null) && !___originalItem.IsEmpty())
                {
                    if (___recipe.ingredients.Count > 0)
                    {
                        QuestEventManager.Current.ScrappedItem(___recipe.ingredients[0]);
                    }
                }
                else
                {
                    itemStack.count = ___recipe.count - itemStack.count;
                    QuestEventManager.Current.CraftedItem(itemStack);
                }
                if (___playSound)
                {
                    Audio.Manager.PlayInsidePlayerHead("craft_complete_item", -1, 0f, false);
                }
            }
        }
      }

      // A halted output keeps originalItem, so the same item is still there for the next attempt.
      if (!___isInventoryFull)
      {
          ___originalItem = ItemValue.None.Clone();
      }
      // The mod taken from the removed slot goes to the inventory, or is dropped if there is no
      // room.
      if (modItemValue != null)
      {
          ItemStack itemStack4 = new ItemStack(modItemValue, 1);
          if (!__instance.xui.PlayerInventory.AddItemNoPartial(itemStack4, false))
          {
              __instance.xui.PlayerInventory.DropItem(itemStack4);
          }
      }
      __result = true;
      return false;
    }
  }

  [HarmonyPatch(typeof(ItemActionEntryRepair))]
  [HarmonyPatch("RefreshEnabled")]
  class PatchItemActionEntryRepairRefreshEnabled {
    /// <summary>
    /// Empty or locked stacks go to the original method unchanged. If repair would leave quality
    /// below 1, the entry is disabled, the flag is set and the original is skipped. For example,
    /// quality 50 with a skill level of 30 gives a loss of 90 and a result of -40.
    /// </summary>
    static bool Prefix(ItemActionEntryRepair __instance) {
      XUiC_ItemStack xuiC_ItemStack = (XUiC_ItemStack)__instance.ItemController;
      ItemStack itemStack = xuiC_ItemStack.ItemStack;
      if (itemStack.IsEmpty() || xuiC_ItemStack.StackLock) {
        return true;
      }
      ItemValue itemValue = itemStack.itemValue;
      EntityPlayerLocal entityPlayer = __instance.ItemController.xui.playerUI.entityPlayer;

      //XXXXX MOD XXXXX
      float qaulityLossFactor = QualityDegradationHelper.CalculateQualityLoss(itemValue, entityPlayer);
      int repairQuality = itemValue.Quality - (int)qaulityLossFactor;
      if (repairQuality < 1) {
        __instance.Enabled = false;
        xuiC_ItemStack.CustomAttributes.SetBool("RepairDisabled", true);
        return false;
      }
      // Clearing the flag lets the original method still disable repair for its own reasons.
      xuiC_ItemStack.CustomAttributes.SetBool("RepairDisabled", false);
      //XXXXX MOD XXXXX

      return true;
    }
  }

  [HarmonyPatch(typeof(ItemActionEntryRepair))]
  [HarmonyPatch("OnDisabledActivate")]
  class PatchItemActionEntryRepairOnDisabledActivate {
    /// <summary>
    /// Returning true means the original handler still runs after the skill tooltip.
    /// </summary>
    static bool Prefix(ItemActionEntryRepair __instance) {
      XUiC_ItemStack xuiC_ItemStack = (XUiC_ItemStack)__instance.ItemController;

      //XXXXX MOD XXXXX
      if (xuiC_ItemStack.CustomAttributes.GetBool("RepairDisabled")) {
        GameManager.ShowTooltip(__instance.ItemController.xui.playerUI.entityPlayer, "You do not have the required skill to repair this item. Increasing Action Skills may allow this item to be repaired.", "ui_denied");
      }
      //XXXXX MOD XXXXX

      return true;
    }
  }

  [HarmonyPatch(typeof(XUiC_ItemInfoWindow))]
  [HarmonyPatch("GetBindingValue")]
  [HarmonyPatch(new Type[] { typeof(string), typeof(string) }, new ArgumentType[] { ArgumentType.Out, ArgumentType.Normal })]
  class PatchXUiC_ItemInfoWindowGetBindingValue {
    // Runs after GetBindingValue(out string, string) and rebuilds the "itemdescription" text,
    // including resetting it to empty when there is no item class; __result is left as the
    // original set it.
    static void Postfix(XUiC_ItemInfoWindow __instance, ref bool __result, ref string value, ref string bindingName, ref ItemClass ___itemClass, ref ItemStack ___itemStack) {
      if (bindingName == "itemdescription") {
        value = "";
        if (___itemClass != null) {
          if (___itemClass.IsBlock()) {
            // Block items take their description key from the block list by item id, not from the
            // item class.
            string descriptionKey = Block.list[___itemClass.Id].DescriptionKey;
            if (Localization.Exists(descriptionKey)) {
              value = Localization.Get(descriptionKey);
            }
          }
          else {
            string descriptionKey2 = ___itemClass.DescriptionKey;
            if (Localization.Exists(descriptionKey2)) {
              value = Localization.Get(descriptionKey2);
            }
          }


          //XXXXX MOD XXXXX
          if ((___itemStack != null) && (___itemStack.itemValue != null) && ___itemStack.itemValue.HasQuality) {
            value += "\nRepaired quality will be : ";
            // Uses the same formula as the repair, so a value below 1 here matches the case where
            // repair is disabled.
            value += (___itemStack.itemValue.Quality - (int)QualityDegradationHelper.CalculateQualityLoss(___itemStack.itemValue, __instance.xui.playerUI.entityPlayer)).ToString();
          }
          //XXXXX MOD XXXXX



        }
      }
    }
  }
}

/// <summary>
/// Turns an item's tags into a quality loss using the player's matching skill custom variable.
/// </summary>
internal static class QualityDegradationHelper {
  public static float CalculateQualityLoss(ItemValue itemValue, EntityPlayerLocal entityPlayer) {
    // Several tags share one variable, so for example both armor tags and constructionTool read
    // the same level.
    Dictionary<string, string> skillVarByTag = new Dictionary<string, string>() {
      { "constructionTool", "AS_ConstructionTools_Lvl" },
      { "miningTool", "AS_MiningTools_Lvl" },
      { "perkPummelPete", "AS_Blunt_Lvl" },
      { "perkSkullCrusher", "AS_Blunt_Lvl" },
      { "perkDeepCuts", "AS_Bladed_Lvl" },
      { "perkElectrocutioner", "AS_Electric_Lvl" },
      { "perkTurrets", "AS_Turret_Lvl" },
      { "perkJavelinMaster", "AS_Javelin_Lvl" },
      { "perkBrawler", "AS_Brawler_Lvl" },
      { "perkArchery", "AS_Archery_Lvl" },
      { "perkGunslinger", "AS_Pistols_Lvl" },
      { "perkBoomstick", "AS_Shotguns_Lvl" },
      { "perkDeadEye", "AS_Rifles_Lvl" },
      { "lightArmor", "AS_ConstructionTools_Lvl" },
      { "heavyArmor", "AS_ConstructionTools_Lvl" },
      { "perkMachineGunner", "AS_Automatics_Lvl" },
    };

    float qaulityLossFactor = 100f;

    // The first tag, in the dictionary's enumeration order, that the item has and whose skill
    // level is at least 20 decides the loss, and the loop stops there.
    foreach (string tag in skillVarByTag.Keys) {
      if (itemValue.ItemClass.HasAnyTags(FastTags.Parse(tag)) && entityPlayer.Buffs.GetCustomVar(skillVarByTag[tag]) >= 20) {
        // Loss is 120 minus the level, so level 45 gives 75. Level 20 gives 100, the same as the
        // default, so the loss falls below 100 only from level 21 upward.
        qaulityLossFactor = 120f - entityPlayer.Buffs.GetCustomVar(skillVarByTag[tag]);
        break;
      }
    }

    return qaulityLossFactor;    
  }
}
