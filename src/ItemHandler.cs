/*
 * Keeps fixed pools of common, corpse and bomb items that are created once in Init and then
 * switched on and off, never destroyed during play. The flat items array holds all pooled entities
 * in the order commons, corpses, bombs, and GetSpareItem relies on that order to search by type.
 * The per-item ItemData objects created in Init are stored in ItemHandlerData and passed to the
 * entities, and ItemHandlerData loads and packs those slots. LoadedState then renames the
 * GameObjects to match the loaded active flags.
 */
using UnityEngine;

public class ItemHandler : Handler {

	public ItemHandlerData itemHandlerData;

	/// <summary>
	/// Singleton set by Awake; a second component is destroyed and the first one stays registered.
	/// </summary>
	public static ItemHandler instance;

	public static int MAX_COMMON_ITEMS = 2;
	public static int MAX_CORPSE_ITEMS = 4;
	public static int MAX_BOMB_ITEMS = 3;
	/// <summary>
	/// With the values shown this is 2+4+3 = 9 slots: indices 0–1 are commons, 2–5 corpses and 6–8
	/// bombs.
	/// </summary>
	public static int MAX_ITEMS = MAX_COMMON_ITEMS+MAX_CORPSE_ITEMS+MAX_BOMB_ITEMS;

	public ItemEntity[] commonItems = new ItemEntity[MAX_COMMON_ITEMS];
	public CorpseEntity[] corpseItems = new CorpseEntity[MAX_CORPSE_ITEMS];
	public BombEntity[] bombItems = new BombEntity[MAX_BOMB_ITEMS];
	public ItemEntity[] items = new ItemEntity[MAX_ITEMS];

	private floatf timeSinceLastBurst = (floatf)0;
	private floatf spawnTimer = (floatf)0;

	public void Awake () {
		if (instance != null) {
			Debug.Log("An instance of this class is already active, destroying this one");
			Object.Destroy(this);
		}else {
			instance = this;
		}
	}

	/// <summary>
	/// holderTypeName is assigned before base.Init runs, and each slot's ItemData replaces any
	/// ItemData already in the matching slot of the data passed in. Corpse slot i takes the
	/// character of player i, if that player exists and has one, so corpse slots are indexed by
	/// player index.
	/// </summary>
	public override void Init(object data) {
		holderTypeName = "Items";
		base.Init(data);
		this.itemHandlerData = data as ItemHandlerData;
		int count = 0;

		for (int i = 0; i < commonItems.Length; i++) {
			commonItems[i] = new GameObject().AddComponent<ItemEntity>();

			itemHandlerData.commonItemsData[i] = new ItemData(1);

			commonItems[i].Init(itemHandlerData.commonItemsData[i]);
			items[count++] = commonItems[i];
		}


		for (int i = 0; i < corpseItems.Length; i++) {
			corpseItems[i] = new GameObject().AddComponent<CorpseEntity>();

			itemHandlerData.corpseItemsData[i] = new ItemData(1);
			corpseItems[i].Init(itemHandlerData.corpseItemsData[i]);

			PlayerEntity p = PlayerHandler.instance.GetPlayerEntity(i);

			if (p != null && p.character != Character.NONE) {
				corpseItems[i].SetCharacter(p.character, p.variant);
			}

			items[count++] = corpseItems[i];
		}

		for (int i = 0; i < bombItems.Length; i++) {
			bombItems[i] = new GameObject().AddComponent<BombEntity>();
			itemHandlerData.bombItemsData[i] = new ItemData(1);
			bombItems[i].Init(itemHandlerData.bombItemsData[i]);
			items[count++] = bombItems[i];
		}


		// Every pooled entity starts deactivated, is parented under the holder and is registered
		// with the world once, so later spawns only toggle state.
		for (int i = 0; i < items.Length; i++) {
			Deactivate(items[i]);
			items[i].tf.parent = holder;
			world.AddEntity(items[i]);
		}

		if (DebugSettings.instance.testSpawnItem != ItemType.NONE) {
			SpawnItem(DebugSettings.instance.testSpawnItem, new Vector2f(world.GetStageCenter().x + (floatf)2, world.stageMax.y));
		}
	}

	public void SetCorpseCharacter(int nr, Character character, CharacterVariant variant = CharacterVariant.DEFAULT) {
		corpseItems[nr].SetCharacter(character, variant);
	}

	public void UpdateItemHandler() {
		timeSinceLastBurst += World.FDELTA_TIME;
	}

	/// <summary>
	/// Deactivates both common items with a wall-hit effect at each one's position and zeroes both
	/// timers.
	/// </summary>
	public void BurstEnded() {
		for (int i = 0; i < commonItems.Length; i++) {
			EffectHandler.instance.CreateWallHitEffect(commonItems[i].GetPosition(), false);
			Deactivate(commonItems[i]);
			spawnTimer = (floatf)0;
			timeSinceLastBurst = (floatf)0;
		}
	}

	public int ActiveCommonItems() {
		int r = 0;
		for (int i = 0; i < commonItems.Length; i++) {
			if (commonItems[i].itemData.active) r++;
		}
		return r;
	}

	public int ActiveBombItems() {
		int r = 0;
		for (int i = 0; i < bombItems.Length; i++) {
			if (bombItems[i].itemData.active) r++;
		}
		return r;
	}

	/// <summary>
	/// Returns null when every slot of that type is active, because Activate passes the null
	/// through.
	/// </summary>
	public ItemEntity SpawnItem(ItemType type, Vector2f pos) {
		return Activate(GetSpareItem(type), pos);
	}

	// This is for corpses only
	public CorpseEntity SpawnCorpse (int playerIndex, Vector2f pos, Side heading) {
		CorpseEntity item = corpseItems[playerIndex];
		item.itemData.active = true;
		item.ResetChangingDataValues();
		item.SetPosition(pos);
		item.UpdateUnityTransform();
		item.gameObject.name = "active"+item.itemType;
		item.PlayAnim("on", "main");
		item.itemData.heading = heading;

		item.Spawn();
		return item;
	}

	/// <summary>
	/// Sets the active flag and resets per-spawn values before positioning, then syncs the Unity
	/// transform so the object appears at pos right away.
	/// </summary>
	public ItemEntity Activate (ItemEntity item, Vector2f pos) {
		if (item == null) {
			print("out of items of that type");
			return null;
		}
		item.itemData.active = true;
		item.ResetChangingDataValues();
		item.SetPosition(pos);
		item.UpdateUnityTransform();
		item.gameObject.name = "active"+item.itemType;
		item.PlayAnim("on", "main");

		item.Spawn();
		return item;
	}

	/// <summary>
	/// Returns early for an entity that is already inactive. Spare items are parked at
	/// World.OFF_SCREEN_POSITION. A corpse with no character skips the "off" animation.
	/// </summary>
	public void Deactivate (ItemEntity item) {
		if (!item.entityData.active) return;

		item.SetPosition(World.OFF_SCREEN_POSITION);
		item.UpdateUnityTransform();
		item.gameObject.name = "spare"+item.itemType;
		item.entityData.active = false;

		if (!item.isCorpse || (item as CorpseEntity).character != Character.NONE) {
			item.PlayAnim("off", "main");
			item.ResetAnimation();
		}
	}

	/// <summary>
	/// Picks the index range from the layout of the items array. For BOMB it scans 6 to 8 and
	/// returns the first inactive slot. Any type not listed scans all nine slots.
	/// </summary>
	private ItemEntity GetSpareItem(ItemType type) {
		int index_from = 0;
		int index_to = items.Length;
		if (type == ItemType.COMMON) {
			index_to = MAX_COMMON_ITEMS;
		}else if (type == ItemType.CORPSE) {
			index_from = MAX_COMMON_ITEMS;
			index_to = MAX_COMMON_ITEMS + MAX_CORPSE_ITEMS;
		}else if (type == ItemType.BOMB) {
			index_from = MAX_COMMON_ITEMS+MAX_CORPSE_ITEMS;
			index_to = MAX_COMMON_ITEMS+MAX_CORPSE_ITEMS+MAX_BOMB_ITEMS;
		}

		for (int i = index_from; i < index_to; i++) {
			if (!items[i].itemData.active) {
				return items[i];
			}
		}

		return null;
	}

	/// <summary>
	/// For each active corpse in hitstun, the last hitter's hit pause is ended first, if that
	/// player exists, and then the corpse's hitstun is ended. The corpse then stops being hittable
	/// by players.
	/// </summary>
	public void SetAllCorpsesToNonColliding() {
		for (int i = 0; i < corpseItems.Length; i++) {
			if (!corpseItems[i].itemData.active) continue;
			HitableData corpse = (corpseItems[i].itemData as HitableData);
			if (corpse.hitstunState != HitstunState.NONE) {
				if (PlayerHandler.instance.GetPlayerEntity(corpse.lastHitterIndex) != null) {
					PlayerHandler.instance.GetPlayerEntity(corpse.lastHitterIndex).EndHitPause();
				}
				corpseItems[i].EndHitstun();
			}
			corpse.canBeHitByPlayer = false;
		}
	}


	public int CorpsesActive() {
		int r = 0;
		for (int i = 0; i < corpseItems.Length; i++) {
			if (corpseItems[i].itemData.active) r++;
		}
		return r;
	}

	/// <summary>
	/// Detaches only active bombs that are attached and whose lastVictimIndex equals playerIndex.
	/// </summary>
	public void DetachItemsOn(int playerIndex) {
		for (int i = 0; i < bombItems.Length; i++) {
			if (bombItems[i].itemData.active && bombItems[i].itemData.attached && bombItems[i].itemData.lastVictimIndex == playerIndex) {
				bombItems[i].Detach();
			}
		}
	}

	/// <summary>
	/// Runs after a state load so the GameObject names agree with the loaded active flags: "active"
	/// plus the type for active items, "spare" plus the type otherwise.
	/// </summary>
	public void LoadedState() {
		// Corpses
		for (int i = 0; i < corpseItems.Length; i++) {
			ItemEntity item = corpseItems[i];
			if (item.itemData.active) {
				item.itemData.active = true;
				item.gameObject.name = "active"+item.itemType;
			}else {
				item.entityData.active = false;
				item.gameObject.name = "spare"+item.itemType;
			}
		}

		for (int i = 0; i < commonItems.Length; i++) {
			ItemEntity item = commonItems[i];
			if (item.itemData.active) {
				item.itemData.active = true;
				item.gameObject.name = "active"+item.itemType;
			}else {
				item.entityData.active = false;
				item.gameObject.name = "spare"+item.itemType;
			}
		}

		for (int i = 0; i < bombItems.Length; i++) {
			ItemEntity item = bombItems[i];
			if (item.itemData.active) {
				item.itemData.active = true;
				item.gameObject.name = "active"+item.itemType;
			}else {
				item.entityData.active = false;
				item.gameObject.name = "spare"+item.itemType;
			}
		}
	}
}

[System.Serializable]
public class ItemHandlerData {

	public ItemData[] commonItemsData;
	public ItemData[] corpseItemsData;
	public ItemData[] bombItemsData;

	/// <summary>
	/// Copies the loaded state into the existing ItemData objects slot by slot, so entities already
	/// holding those objects keep them. The load arrays must have at least as many slots as the
	/// MAX_* counts.
	/// </summary>
	public void Load(ItemHandlerData load, bool saving) {
		for (int i = 0; i < ItemHandler.MAX_COMMON_ITEMS; i++) {
			commonItemsData[i].Load(load.commonItemsData[i]);
		}
		for (int i = 0; i < ItemHandler.MAX_CORPSE_ITEMS; i++) {
			corpseItemsData[i].Load(load.corpseItemsData[i]);
		}
		for (int i = 0; i < ItemHandler.MAX_BOMB_ITEMS; i++) {
			bombItemsData[i].Load(load.bombItemsData[i]);
		}
	}

	/// <summary>
	/// Fills every slot up front, so Load and Pack never meet a null entry.
	/// </summary>
	public ItemHandlerData() {
		commonItemsData = new ItemData[ItemHandler.MAX_COMMON_ITEMS];
		corpseItemsData = new ItemData[ItemHandler.MAX_CORPSE_ITEMS];
		bombItemsData = new ItemData[ItemHandler.MAX_BOMB_ITEMS];
		for (int i = 0; i < ItemHandler.MAX_COMMON_ITEMS; i++) {
			commonItemsData[i] = new ItemData(1);
		}
		for (int i = 0; i < ItemHandler.MAX_CORPSE_ITEMS; i++) {
			corpseItemsData[i] = new ItemData(1);
		}
		for (int i = 0; i < ItemHandler.MAX_BOMB_ITEMS; i++) {
			bombItemsData[i] = new ItemData(1);
		}
	}

	/// <summary>
	/// Writes the slots in the order commons, corpses, bombs, each under a header such as "Corpse
	/// Item 2", and removes each header after its item is written.
	/// </summary>
	public void Pack(SendableState p, bool extensive) {
		for (int i = 0; i < ItemHandler.MAX_COMMON_ITEMS; i++) {
			p.AddHeader("Common Item "+i);
			commonItemsData[i].Pack(p, extensive);
			p.RemoveHeader();
		}
		for (int i = 0; i < ItemHandler.MAX_CORPSE_ITEMS; i++) {
			p.AddHeader("Corpse Item "+i);
			corpseItemsData[i].Pack(p, extensive);
			p.RemoveHeader();
		}
		for (int i = 0; i < ItemHandler.MAX_BOMB_ITEMS; i++) {
			p.AddHeader("Bomb Item "+i);
			bombItemsData[i].Pack(p, extensive);
			p.RemoveHeader();
		}
	}
}
