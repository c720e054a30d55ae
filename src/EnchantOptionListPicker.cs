/*
 * Builds the enchant options offered for an item, chosen by purpose. Mythic crafting gets a base
 * list that is fixed or read from the item table. Mythic add-options get the cached epic list plus
 * four ancient options. Any other purpose gets the epic list with the item's remelted option moved
 * to the front.
 */
using fmCommon;
using System;
using System.Collections.Generic;

public class EnchantOptionListPicker : Singleton<EnchantOptionListPicker> {
	private List<eOption> _epicOptions = new List<eOption>();

	public EnchantOptionListPicker()
	{
	}

	private void Init() {
		if (_epicOptions.Count == 0) {
			// Steps through the underlying enum integers. On the first call it caches every value
			// from FullPowerS to BackTriple inclusive, except UniqueS.
			for (eOption opt = eOption.FullPowerS; opt <= eOption.BackTriple; ++opt) {
				if (opt == eOption.UniqueS) {
					continue;
				}
				_epicOptions.Add(opt);
			}
		}
	}

	public List<eOption> GetOptionList(rdItem item, EnchantPurpose purpose) {
		Init();

		switch (purpose) {
			case EnchantPurpose.MythicCraft:	return GetBaseOptions(item.Parts);
			case EnchantPurpose.MythicAddOpt: {
				List<eOption> options = GetEpicOptions(item, false);
				options.AddRange(GetAncientOptions());
				return options;
			}
			default:							return GetEpicOptions(item, true);
		}
	}

	private List<eOption> GetEpicOptions(rdItem item, bool remeltTop) {
		// Works on a copy, so callers can add to or reorder the result without touching the cache.
		eOption[] opts = new eOption[_epicOptions.Count];
		_epicOptions.CopyTo(opts);

		List<eOption> epics = new List<eOption>(opts);

		if (remeltTop) {
			rdOption remelt = item.AddOpts.Find(r=>r.Remelt);
			if (remelt != null) {
				// Moves the first remelted option to the front. With [A, B, C] and remelt C the
				// result is [C, A, B]. If C was not in the list, it is still inserted first.
				epics.Remove(remelt.Kind);
				epics.Insert(0, remelt.Kind);
			}
		}

		return epics;
	}

	private List<eOption> GetAncientOptions() {
		return new List<eOption>(){
			eOption.OnlyAttendSword,
			eOption.OnlyAttendMagic,
			eOption.OnlyAttendKnuckle,
			eOption.OnlyAttendMin,
		};
	}

	private List<eOption> GetBaseOptions(eParts part) {
		if (part == eParts.WEAPON) {
			return new List<eOption>(){
				eOption.MythicElement_Fire,
				eOption.MythicElement_Water,
				eOption.MythicElement_Wind,
				eOption.leadership,
			};
		}

		Dictionary<int, fmDataItem> source = Singleton<DataTable>.instance.Table.Find<fmDataItem>(eFmDataType.Item);
		List<fmDataItem> table = new List<fmDataItem>();
		foreach (var kv in source) {
			table.Add(kv.Value);
		}
		// Collects each distinct option of the BETA items for this part, in order of first
		// appearance.
		List<fmDataItem> filtered = table.FindAll(r=>r.m_eBeyond==eBeyond.BETA&&r.m_eParts==part);

		List<eOption> options = new List<eOption>();
		foreach (var filteredItem in filtered) {
			foreach (var opt in filteredItem.m_nArrOptions) {
				eOption o = (eOption)opt;
				if (options.Contains(o)) {
					continue;
				}
				options.Add(o);
			}
		}

		return options;
	}
}
