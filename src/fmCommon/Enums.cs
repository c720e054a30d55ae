/*
 * Shared enums whose integer values are stored in the data table and carried in packets, so an
 * entry's position is its meaning on both client and server. eOption packs a grade into its high
 * byte. The normal options count up from NONE and stay below 256, so (int)opt >> 8 gives 0
 * (eOptGrade.Normal) for all of them. FullPowerS 0x0401 gives 4 (Epic), SETAttack 0x0701 gives 7
 * (Set) and AncientCA 0x0901 gives 9 (Mythic). Inserting or reordering an entry shifts every later
 * value.
 */
namespace fmCommon
{
	/// <summary>
	/// Option kind. The option grade (eOptGrade) sits in the bits above the low byte:
	/// kind = (grade << 8) | index.
	/// </summary>
	public enum eOption
	{
		NONE = 0,
		// item base options
		MINATK,
		MAXATK,
		/// <summary>
		/// Formula.OptRangeDisplayer looks for the case-sensitive text "Rate" in the name.
		/// CriticalRate and BonusAttackRate therefore keep a one-step range at any level, while
		/// DMG_DIFF_ATTACK_RATE and CRUSHINGBLOW_RATE_ADD grow with level, so renaming an entry
		/// changes its rolls.
		/// </summary>
		CriticalRate,
		ELEMENT,
		ATK,
		FindMagicalObject,
		CRUSHINGBLOW_RATE_ADD,
		// ability values
		Attack,
		MinAttackStep,
		MaxAttackStep,
		BonusAttack,
		BonusAttackRate,
		Defenese,
		Hp,
		PrimaryElement,
		Pspeed,
		PspeedRate,
		ExtraChance,
		CrushBlow,
		DmgReduce,
		PlusSetItemRate,
		DMG_DIFF_ATTACK_RATE,
		DMG_DIFF_ATTACK_RATE_PLUS,
		DMG_DIFF_HITED_RATE,
		DMG_DIFF_HITED_RATE_PLUS,
		DMG_SAME_ATTACK_RATE,
		DMG_SAME_ATTACK_RATE_PLUS,
		DMG_SAME_HITED_RATE,
		DMG_SAME_HITED_RATE_PLUS,
		MINDAMAGE,
		PHYDEF,
		MAGDEF,
		PARRYING,
		COUNTER,
		HITUP,
		CRIPROB,
		CRIDEF,
		EVADE,
		SPEED,
		NUKEDAMAGE,
		NUKEDEF,
		MAXHP,
		HPREGEN,
		SOLDIER,
		SOLDIER_FORMATION,
		SOLDIER_BONUSATKMOD,
		SOLDIER_HP,
		SOLDIER_HPREGEN,
		FACESUPPORT_HP_REGEN,
		SOLDIER_NUKEDAMAGE,
		SOLDIER_RESURRECTION_TIME,
		SOLDIER_NUKEKILL_HPRECOVERY,
		SOLDIER_ATTACKED_RECOVERY,
		SOLDIER_ATTACK_RECOVERY,
		SOLDIER_KILL_POINT,
		ElementRegist1_0,
		ElementRegist1_1,
		ElementRegist1_2,
		ElementRegist1_3,
		ElementAbsorb1_0,
		ElementAbsorb1_1,
		ElementAbsorb1_2,
		ElementAbsorb1_3,
		// mythic weapon base options (each stands for an element)
		MythicElement_Fire,
		MythicElement_Water,
		MythicElement_Wind,
		leadership,

		// Epic grade
		FullPowerS = 0x0401,
		UniqueS,
		BackTriple,

		// Set grade
		SETAttack = 0x0701,
		SETExpRate,
		SETExtraStone,
		SETFindMagicItemRate,
		SETLuck,
		SETPoison,
		SETFire,
		SETIce,
		SETNature,
		SETNone,
		SETThorn,
		SETRecovery,
		SETHP,
		SETBurn,
		SETFreeze,
		xALLSET,

		// Mythic grade (ancient options)
		AncientCA = 0x0901,
		AncientWA,
		AncientCD,
		AncientWD,
		OnlyAttendSword,
		OnlyAttendMagic,
		OnlyAttendKnuckle,
		OnlyAttendMin,
	}

	/// <summary>
	/// Option grade, the high byte of eOption. Options below FIXED can be re-rolled.
	/// </summary>
	public enum eOptGrade
	{
		/// <summary>
		/// Each value must equal the high byte used in eOption: Epic 4, Set 7 and Mythic 9 line up
		/// with the base values there.
		/// </summary>
		Normal = 0,
		Magic,
		Rare,
		Legend,
		Epic,
		Heroic,
		FIXED,
		Set,
		Impressive,
		Mythic,
	}

	/// <summary>
	/// Shares values 0..5 with eOptGrade, but 6 is Elite here and FIXED there, so a cast between
	/// the two is wrong past Heroic.
	/// </summary>
	public enum eGrade
	{
		Normal = 0,
		Magic,
		Rare,
		Legend,
		Epic,
		Heroic,
		Elite,
	}

	public enum eItemGrade
	{
		COMMON = 0,
	}

	/// <summary>
	/// Formula.RemeltRuby multiplies by 1 + this value: NONE 1, ANCIENT 2, MYTHIC 3, BETA 4.
	/// </summary>
	public enum eBeyond
	{
		NONE = 0,
		ANCIENT,
		MYTHIC,
		BETA,
	}

	public enum eParts
	{
		WEAPON = 0,
		Blessing,
	}

	public enum eElement
	{
		NONE = 0,
		FIRE,
		WATER,
		WIND,
	}

	public enum eReward
	{
		item = 0,
		GOLD,
		RUBY,
		magicStone,
		Exp,
		secretStoneKey,
		ComeBackReward,
		LEVELPER,
		_99 = 99,
	}

	public enum eFinance
	{
		gold = 0,
		food,
		ruby,
		magicStone,
		dragonHeart,
		redMark,
		_A = 10,
		_E = 14,
	}

	public enum eShop
	{
		Product = 0,
		_1,
		_2,
	}

	public enum eRefresh
	{
		FREE = 0,
		GOLD,
		RUBY,
		BY_RUBY,
		AllVideo,
	}

	public enum eLevel
	{
		Normal = 0,
		Hard,
		Expert,
		Master,
	}

	public enum eTrait
	{
		Common = 0,
	}

	public enum eMission
	{
		LOOT_ITEM = 0,
		ITEM_SELL,
		ExploreClear,
		MazeClear,
		TombClear,
		DungeonClear,
		Combine,
		CraftItem,
		RemeltWeapon,
	}

	public enum eFmDataType
	{
		Item = 0,
		Monster,
		Map,
		DATA_MAP_DUNGEON,
		DATA_EXPLORE,
		MAZE,
		InDungeon,
		Mission,
		shop,
		Exp,
		SetEffect,
	}

	public enum eBattleKind
	{
		Explore = 0,
		Maze,
		Lair,
		Dungeon,
	}

	public enum eBattleResult
	{
		LOSE = 0,
		WIN = 1,
	}

	public enum eActType
	{
		ATTACK = 0,
		EXTRA_ATTACK,
		POTENTIALLY,
		POISON,
		HEALING,
		THORN,
		EXTERMINATION,
		BURN,
		FREEZE,
	}

	/// <summary>
	/// FmPacket.Deserialize casts the header's error int to this enum, and SUCCESS (0) is the unset
	/// default, so new codes go at the end.
	/// </summary>
	public enum eErrorCode
	{
		SUCCESS = 0,
		Lord_NotExist,
		Lord_AlreadyExistName,
		MAZE_LEVEL_NOT_ENOUGH,
		DTOMB_COUNT_NONE,
		SOCIAL_CONNECT_ERR,
		GOLD_NOT_ENOUGH,
		RUBY_NOT_ENOUGH,
		STONE_NOT_ENOUGH,
		POINT_NOT_ENOUGH,
		KEY_NOT_ENOUGH,
		REFRESH_COUNT_NONE,
		ITEM_EQUIPPED,
		REMELT_LIMITED,
		REMELT_NOT_LIMITED,
	}

	public enum eAppOs
	{
		ANDROID = 0,
		IOS,
	}
}
