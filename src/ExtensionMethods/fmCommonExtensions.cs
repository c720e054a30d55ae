/*
 * Extension methods that turn item, option, monster, reward and currency records into Unity
 * rich-text strings, UI row data and sprites, plus a few helpers that read or change shared game
 * state. Nearly every method reaches into the DataTable, LanguageManager, Global or SpriteManager
 * singletons, so those must be ready before any call. Whole-item text comes from the item-level
 * ToUIString and list builders, which call the per-option ToUIString or ToUIStringData for each
 * line. The compared variants add signed differences from ComparedString. Colours come from
 * szDicGradeColor, with option grades first mapped through ToeGrade, and set bonuses are counted
 * across Global's item list by GetSETCount and expanded into tier rows by ExtractSetOption.
 */
using fmCommon;
using System;
using System.Collections.Generic;

namespace ExtensionMethods
{
    public static class fmCommonExtensions
    {
        /// <summary>
        /// Shared colour table indexed with [] throughout this class, so a grade that is not a key
        /// here throws KeyNotFoundException wherever that grade is rendered. It is public and
        /// mutable, so a change made anywhere alters every later colour lookup.
        /// </summary>
        public static System.Collections.Generic.Dictionary<eGrade, string> szDicGradeColor = new Dictionary<eGrade, string>()
        {
            {eGrade.Normal, "#ffffff"},
            {eGrade.Magic, "#0076ff"},
            {eGrade.Rare,"#ffef11"},
            {eGrade.Legend, "#ffb413"},
            {eGrade.Epic, "#ff0000"},
            {eGrade.Heroic, "#50ff2F"},
            {eGrade.Elite, "#ff44ea"}
        };

        /// <summary>
        /// Assigns eight members from baseItem onto an existing target and leaves every other
        /// member of target unchanged. BaseOpt and AddOpts are list references, so afterwards both
        /// items share the same option lists and editing one item's options changes the other's.
        /// </summary>
        public static void CopyTo(this rdItem baseItem, rdItem target)
        {
            target.Code = baseItem.Code;
            target.BaseOpt = baseItem.BaseOpt;
            target.AddOpts = baseItem.AddOpts;
            target.Equip = baseItem.Equip;
            target.Grade = baseItem.Grade;
            target.Lv = baseItem.Lv;
            target.Parts = baseItem.Parts;
            target.Slot = baseItem.Slot;
        }

        public static T GetTable<T>(this rdItem item) where T : fmData
        {
            // Looks up the row keyed by the item's Code and returns it typed as T, so the caller
            // picks the table row type.
            return Singleton<DataTable>.instance.Table.Find<T>(item.Code);
        }

        public static string GetImageName(this rdItem item)
        {
            // Reads the image name from the fmDataItem row for the item's Code. The result of Find
            // is used directly, with no null check.
            return Singleton<DataTable>.instance.Table.Find<fmDataItem>(item.Code).m_strImage;
        }

        public static void SetEquip(this rdItem item, bool bEquip = true)
        {
            // Sets the flag on the item first and then reports it to Global by slot, so the item
            // and Global's record agree on the equip state.
            item.Equip = bEquip;
            Singleton<Global>.instance.SetEquip(item.Slot, bEquip);
        }

        public static void SetItemBroadcast(this List<rdItem> items)
        {
            // Keeps only items whose grade is Epic or higher by enum value. When none qualify, no
            // message is sent.
            var high = items.FindAll(r=> r.Grade >= eGrade.Epic);
            if(high.Count > 0)
            {
                List<NotifyMsg.InitData> data = new List<NotifyMsg.InitData>();
                foreach (var item in high)
                {
                    // Each high-grade item becomes one notice under the player's own nickname,
                    // with the whole item serialized by ToJsonString as the contents.
                    data.Add(new NotifyMsg.InitData() { name = Singleton<Global>.instance.Nickname, contents = item.ToJsonString() });
                }
                // All notices are handed over in one batch instead of one call per item.
                Immortal<NotifyMsgController>.instance.AddMsgOwn(data);
            } 
        }

        public static UnityEngine.Sprite GetBGSprite(this fmDataMap  map)
        {
            // Loads from a Resources folder path built from the map's name code. Resources.Load
            // returns null when no sprite exists at that path.
            return UnityEngine.Resources.Load<UnityEngine.Sprite>("Sprites/" + map.m_strNameCode);
        }

        public static fmDataItem GetTable(this rdItem item)
        {
            // Same lookup as GetTable<fmDataItem>, but without a type argument, for the common
            // case of reading the item row.
            return Singleton<DataTable>.instance.Table.Find<fmDataItem>(item.Code);
        }

        public static int GetSETCount(this List<rdItem> itemList, eOption setOpt)
        {
            int setCnt = 0;
            // Only equipped items count, and an item qualifies through the requested set option or
            // through xALLSET, which counts toward every set.
            var setItems = itemList.FindAll(r => (r.AddOpts.ContainsSET(setOpt) && r.Equip == true));
            foreach (var item in setItems)
            {
                // Adds the value of the first add option in list order that is either this set or
                // xALLSET, truncated to int. Example: one equipped item with this set at 1 and one
                // with xALLSET at 2 give 3.
                setCnt += (int)item.AddOpts.Find(r => r.Kind == setOpt || r.Kind == eOption.xALLSET).Value;
            }
            return setCnt;
        }

        /// <summary>
        /// Returns true at the first option that is either the requested set or xALLSET. An empty
        /// list gives false.
        /// </summary>
        public static bool ContainsSET(this List<rdOption> opts, eOption setOpt)
        {
            foreach (var item in opts)
            {
                if (item.Kind == setOpt)
                    return true;
                else if (item.Kind == eOption.xALLSET)
                    return true;
            }
            return false;
        }

        public static void ToXOR(this rdOption opt, byte key)
        {
            // XORs each of the four bytes of the Kind's int value with the key. XOR is its own
            // inverse, so calling ToXOR again with the same key restores both fields.
            byte[] val = BitConverter.GetBytes((int)opt.Kind);
            for (int i = 0; i < val.Length; i++)
            {
                val[i] ^= key;
            }
            opt.Kind = (eOption)BitConverter.ToInt32(val, 0);

            // Works on the float's raw bit pattern, not its numeric value, so the scrambled Value
            // is generally a meaningless number until it is XORed back with the same key.
            val = BitConverter.GetBytes(opt.Value);
            for (int i = 0; i < val.Length; i++)
            {
                val[i] ^= key;
            }
            opt.Value = BitConverter.ToSingle(val, 0);
        }

        public static fmDataMission GetTable(this rdMission mis)
        {
            // Looks up the mission row keyed by the mission's Code.
            return Singleton<DataTable>.instance.Table.Find<fmDataMission>(mis.Code);
        }

        /// <summary>
        /// Only weapons carry an element. The option's float value is cast to eElement. Every other
        /// part, and any weapon without the option, gives NONE.
        /// </summary>
        public static eElement GetElement(this rdItem item)
        {
            if (item.Parts == eParts.WEAPON)
            {
                var elOpt = item.BaseOpt.Find(r => r.Kind == eOption.ELEMENT);
                if (elOpt != null)
                    return (eElement)elOpt.Value;
            }

            return eElement.NONE;
        }

        public static string ToUIString(this rdItem item)
        {
            // Builds rich text of one header line, then the base options, then the add options,
            // each ending in a newline.
            string itemInfo = string.Empty;

            // The header holds the table name code as stored, not localized, coloured by item
            // grade, followed by a smaller white level tag.
            itemInfo = string.Format("<color={0}>{1}</color>    <size=16><color=white>Lv.{2}</color></size>\n",
                szDicGradeColor[item.Grade],
                item.GetTable().m_strNameCode,
                item.Lv);

            if (item.Parts == eParts.WEAPON)
            {
                // Weapons must carry MINATK, MAXATK and CriticalRate in BaseOpt. List.Find returns
                // null for a missing one, and reading .Value then throws.
                float minATK = item.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float maxATK = item.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;
                float critical = item.BaseOpt.Find(r => r.Kind == eOption.CriticalRate).Value;
                // Weapons show one combined line of the localized ATK label with the min~max
                // range, then the localized critical label and its value.
                itemInfo += string.Format("<color=white>{0} ({1}~{2})      {3} {4}</color>\n",
                    Singleton<LanguageManager>.instance.Get(eOption.ATK.ToString()),
                    minATK,
                    maxATK,
                    Singleton<LanguageManager>.instance.Get(eOption.CriticalRate.ToString()),
                    critical);
            }
            else
            {
                // Non-weapons list each base option on its own line in list order.
                foreach (var opt in item.BaseOpt)
                {
                    itemInfo += opt.ToUIString() + "\n";
                }
            }

            foreach (var addopt in item.AddOpts)
            {
                itemInfo += addopt.ToUIString() + "\n";
            }
            return itemInfo;
        }

        public static string ToUIString(this rdOption opt)
        {
            // The enum name does two jobs here. It is the localization key, and any name
            // containing "Rate" gets a percent sign. Example: CriticalRate with Value 5 gives
            // "<localized> +5%".
            string optStr = opt.Kind.ToString();
            string label = string.Format("{0} +{1}", Singleton<LanguageManager>.instance.Get(optStr), opt.Value);
            if (optStr.Contains("Rate"))
                label += "%";

            // The label is coloured by the option's own grade mapped through ToeGrade, not by the
            // item's grade, and a white "R" follows when the option is remelted.
            return string.Format("<color={0}>{1}</color> <color=white>{2}</color>",
                szDicGradeColor[opt.Grade.ToeGrade()],
                label,
                opt.Remelt == true ? "R" : string.Empty);
        }

        public static eOptGrade ToOptGrade(this eOption opt)
        {
            // Option kinds keep their grade in the bits above the low eight. Example: a kind whose
            // int value is 0x0305 shifts right by 8 to grade 3.
            return (eOptGrade)((int)opt >> 8);
        }

        public static eGrade ToeGrade(this eOptGrade og)
        {
            // Traces: Normal and any unlisted grade give default(eGrade), Magic gives Normal, Epic
            // gives Epic, Legend gives Legend, Heroic gives Elite, and Set gives Heroic. The
            // result picks the colour from szDicGradeColor.
            switch (og)
            {
                case eOptGrade.Normal:
                    return default(eGrade);
                case eOptGrade.Magic:
                    return eGrade.Normal;
                case eOptGrade.Epic:
                    return eGrade.Epic;
                case eOptGrade.Legend:
                    return eGrade.Legend;
                case eOptGrade.Heroic:
                    return eGrade.Elite;
                case eOptGrade.Set:
                    return eGrade.Heroic;
            }
            return default(eGrade);
        }

        public static int Normalize(this eOption opt)
        {
            // Keeps only the low eight bits, dropping the grade that ToOptGrade reads. Example:
            // 0x0305 gives 5.
            return ((int)opt & 0xFF);
        }

        public static ItemOptionItem.InitData ToUIStringData(this rdOption opt)
        {
            ItemOptionItem.InitData newData = new ItemOptionItem.InitData();
            string optStr = opt.Kind.ToString();
            // Set-grade options show only a green name with no value and are marked not
            // comparable, so ToAddedOptComparedUIString appends no difference to them.
            if(opt.Kind.ToOptGrade() == eOptGrade.Set)
            {
                newData.szKind = string.Format("<color=#50ff2F>{0}</color>", Singleton<LanguageManager>.instance.Get(optStr));
                newData.szValue = string.Empty;
                newData.isCompareable = false;
            }
            else if(opt.Kind == eOption.CRUSHINGBLOW_RATE_ADD)
            {
                // The stored value is a multiplier of the formula's crushing-blow rate, and the
                // product is always shown as a percent. Example: Value 2 with a rate of 5 shows
                // "+10%".
                int crushingRate = Formula.theFormula.CrushingBlowRate;

                newData.szKind = string.Format("<color={0}>{1}</color>",
                    szDicGradeColor[opt.Grade.ToeGrade()],
                    Singleton<LanguageManager>.instance.Get(optStr));
                newData.szValue = string.Format("<color={0}>+{1}%</color>",
                    szDicGradeColor[opt.Grade.ToeGrade()],
                    opt.Value * crushingRate);
            }
            else
            {
                newData.szKind = string.Format("<color={0}>{1}</color>",
                    szDicGradeColor[opt.Grade.ToeGrade()],
                    opt.Kind == 0 ? "??" : Singleton<LanguageManager>.instance.Get(optStr));
                newData.szValue = string.Format("<color={0}>+{1}{2}</color>",
                    szDicGradeColor[opt.Grade.ToeGrade()],
                    opt.Value.OptionValueToString(),
                    optStr.Contains("Rate") ? "%" : string.Empty);
            }
            // The remelt flag is copied in all three branches, after whichever branch ran.
            newData.isRemelt = opt.Remelt;
            return newData;
        }

        static string ComparedString(float current, float baseValue, string fmt = "{0}")
        {
            // The difference is current minus baseValue. Negatives are red and carry their own
            // minus sign, positives are green with an explicit "+", and zero is grey.
            float diff = current - baseValue;
            if (diff < 0)
            {
                // fmt is spliced into the format string and receives the difference as {0}.
                // Example: current 12.5, baseValue 10 and "{0:0.00}" give
                // "<color=#50ff2F>+2.50</color>".
                return string.Format("<color=red>" + fmt + "</color>", diff);
            }
            else if (diff > 0)
            {
                return string.Format("<color=#50ff2F>+" + fmt + "</color>", diff);
            }
            else
            {
                return string.Format("<color=grey>" + fmt + "</color>", diff);
            }
        }

        public static string GetFullName(this rdItem item)
        {
            string iName = string.Empty;

            // ANCIENT and MYTHIC items get a coloured, localized prefix. Any other Beyond value
            // gets none.
            if (item.Beyond == eBeyond.ANCIENT)
            {
                iName = string.Format("<color=#fd63ff>{0}</color> ", Singleton<LanguageManager>.instance.Get("token400"));
            }
            else if (item.Beyond == eBeyond.MYTHIC)
            {
                iName = string.Format("<color=#fdff74>{0}</color> ", Singleton<LanguageManager>.instance.Get("token433"));
            }

            // Unlike the item-level ToUIString, the name code is localized here, and a localized
            // part suffix keyed as "Suffix.<Parts>" follows it, both in the grade colour.
            iName += string.Format("<color={2}>{0} {1}</color>",
                Singleton<LanguageManager>.instance.Get(item.GetTable().m_strNameCode),
                Singleton<LanguageManager>.instance.Get("Suffix." + item.Parts.ToString()),
                szDicGradeColor[item.Grade]);

            return iName;
        }

        public static string GetNameString(this rdItem item)
        {
            string itemName = string.Empty;
            // The level is white when the lord level meets the item level and red otherwise.
            // Example: lord level 30 shows Lv.30 in white and Lv.31 in red.
            if (Singleton<Global>.instance.LordLevel >= item.Lv)
            {
                itemName = string.Format("{0}\n<color=white>Lv.{1}</color>",
                        item.GetFullName(),
                        item.Lv);
            }
            else
            {
                itemName = string.Format("{0}\n<color=red>Lv.{1}</color>",
                        item.GetFullName(),
                        item.Lv);
            }
            // A third line holds the grade name, localized from the enum name and coloured by that
            // grade.
            itemName += string.Format("\n<color={0}>{1}</color>", szDicGradeColor[item.Grade],
                    Singleton<LanguageManager>.instance.Get(item.Grade.ToString()));

            return itemName;
        }


        /// <summary>
        /// compItem is the item being shown and baseItem is the reference. Each value is followed
        /// by its difference from baseItem, and options only baseItem has are listed at the end of
        /// each section as losses.
        /// </summary>
        public static string ToComparedUIString(this rdItem baseItem, rdItem compItem)
        {
            string itemInfo = string.Empty;
            // The weapon branch is chosen by baseItem's part but reads compItem's weapon stats
            // too, so both items must carry MINATK, MAXATK and CriticalRate.
            if (baseItem.Parts == eParts.WEAPON)
            {
                float minATK = compItem.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float maxATK = compItem.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;
                float critical = compItem.BaseOpt.Find(r => r.Kind == eOption.CriticalRate).Value;

                float bMinATK = baseItem.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float bMaxATK = baseItem.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;
                float bCritical = baseItem.BaseOpt.Find(r => r.Kind == eOption.CriticalRate).Value;
                // Placeholders {5} and {6} put the min and max differences right after the
                // absolute range, and {7} puts the critical difference right after the critical
                // value.
                itemInfo += string.Format("<color=white>{0} ({1}~{2})({5}~{6})      {3} {4}{7}</color>\n",
                    Singleton<LanguageManager>.instance.Get(eOption.ATK.ToString()),
                    minATK,
                    maxATK,
                    Singleton<LanguageManager>.instance.Get(eOption.CriticalRate.ToString()),
                    critical,
                    ComparedString(minATK, bMinATK),
                    ComparedString(maxATK, bMaxATK),
                    ComparedString(critical, bCritical));
            }
            else
            {
                foreach (var opt in compItem.BaseOpt)
                {
                    // ToUIString adds no newline. The difference and the newline are appended just
                    // after it.
                    itemInfo += opt.ToUIString();
                    var bOpt = baseItem.BaseOpt.Find(r => r.Kind == opt.Kind);
                    // A base option the reference lacks is compared against 0, so its whole value
                    // shows as a green gain.
                    float bValue = 0;
                    if (bOpt != null)
                        bValue = bOpt.Value;
                    itemInfo += string.Format(" ({0})\n", ComparedString(opt.Value, bValue));
                }

                // Options on the reference that the shown item lacks appear grey with their
                // reference value in red after a minus sign.
                foreach (var opt in baseItem.BaseOpt)
                {
                    var compOpt = compItem.BaseOpt.Find(r => r.Kind == opt.Kind);
                    if (compOpt == null)
                        itemInfo += string.Format("<color=grey>{0}</color> <color=red>-{1}</color>\n",
                            Singleton<LanguageManager>.instance.Get(opt.Kind.ToString()),
                            opt.Value);
                }
            }

            foreach (var opt in compItem.AddOpts)
            {
                itemInfo += opt.ToUIString();
                var bOpt = baseItem.AddOpts.Find(r => r.Kind == opt.Kind);
                float bValue = 0;
                if (bOpt != null)
                    bValue = bOpt.Value;
                itemInfo += string.Format(" ({0})\n", ComparedString(opt.Value, bValue));
            }

            foreach (var opt in baseItem.AddOpts)
            {
                var compOpt = compItem.AddOpts.Find(r => r.Kind == opt.Kind);
                if (compOpt == null)
                    itemInfo += string.Format("<color=grey>{0}</color> <color=red>-{1}</color>\n",
                        Singleton<LanguageManager>.instance.Get(opt.Kind.ToString()),
                        opt.Value);
            }
            return itemInfo;
        }

        public static string OptionValueToString(this float value)
        {
            // An exact zero shows as "??". Any other value uses default float formatting in the
            // current culture.
            return value == 0 ? "??" : string.Format("{0}", value);
        }

        public static List<ItemOptionItem.InitData> ToBaseOptUIString(this rdItem item)
        {
            List<ItemOptionItem.InitData> dataList = new List<ItemOptionItem.InitData>();
            // Weapons produce exactly two rows: an uncoloured ATK range row and the critical row
            // from ToUIStringData. Other parts produce one row per base option.
            if (item.Parts == eParts.WEAPON)
            {
                float minATK = item.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float maxATK = item.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;

                var info = new ItemOptionItem.InitData();
                info.szKind = string.Format("{0}", Singleton<LanguageManager>.instance.Get(eOption.ATK.ToString()));
                info.szValue = string.Format("{0}~{1}", minATK.OptionValueToString(), maxATK.OptionValueToString());
                dataList.Add(info);

                // CriticalRate must exist on a weapon, because ToUIStringData reads Kind from the
                // option it is given.
                var crtOpt = item.BaseOpt.Find(r => r.Kind == eOption.CriticalRate);
                info = crtOpt.ToUIStringData();
                dataList.Add(info);
            }
            else
            {
                foreach (var opt in item.BaseOpt)
                {
                    dataList.Add(opt.ToUIStringData());
                }
            }
            return dataList;
        }

        public static List<ItemOptionItem.InitData> ToAddOptUIString(this rdItem item)
        {
            List<ItemOptionItem.InitData> dataList = new List<ItemOptionItem.InitData>();
            foreach (var addopt in item.AddOpts)
            {
                // Tier rows from ExtractSetOption are inserted right after the set-grade option's
                // own row. ExtractSetOption reads the item's first set-grade add option, not
                // necessarily the one at this step.
                dataList.Add(addopt.ToUIStringData());
                if(addopt.Kind.ToOptGrade() == eOptGrade.Set)
                {
                    dataList.AddRange(item.ExtractSetOption());
                }
            }
            return dataList;
        }

        public static List<ItemOptionItem.InitData> ExtractSetOption(this rdItem item)
        {
            List<ItemOptionItem.InitData> dataList = new List<ItemOptionItem.InitData>();

            // Only the first set-grade add option is expanded. With none, or with no reference
            // list for its kind, the result is empty.
            var opt = item.AddOpts.Find(r => r.Kind.ToOptGrade() == eOptGrade.Set);
            if (opt != null)
            {
                List<fmSetEffect> setOpts = null;
                if (fmStatEx.TryGetRefList(opt.Kind, out setOpts))
                {
                    // Counts the set pieces among the equipped items in Global's item list.
                    int setCntCurr = Singleton<Global>.instance.ItemList.GetSETCount(opt.Kind);
                    // An unequipped item adds one, which previews the count as if it were
                    // equipped. Example: two equipped pieces while viewing an unequipped third
                    // gives 3, so tiers needing 2 or 3 show green and a tier needing 4 shows grey.
                    setCntCurr += item.Equip == true ? 0 : 1;
                    foreach (var setOpt in setOpts)
                    {
                        var setInfo = new ItemOptionItem.InitData();
                        setInfo.isCompareable = false;
                        string col = string.Format("<color={0}>   ", setCntCurr >= setOpt.SetCnt ?
                            "green" : "grey");

                        // The localized token text becomes part of the format string itself, so
                        // its placeholders are filled: {0} with the tier's SetCnt and {1} with the
                        // localized bonus name.
                        setInfo.szKind = string.Format(col + Singleton<LanguageManager>.instance.Get("token120") + "-{1}</color>", setOpt.SetCnt,
                            Singleton<LanguageManager>.instance.Get(setOpt.AddOpt.ToString()));
                        // A bonus whose enum name contains "Rate" gets a percent sign after its
                        // value.
                        setInfo.szValue = string.Format(col + "{0}{1}</color>", setOpt.Value,
                            setOpt.AddOpt.ToString().Contains("Rate") ? "%" : string.Empty);
                        dataList.Add(setInfo);
                    }
                }
            }

            return dataList;
        }

        public static List<ItemOptionItem.InitData> ToBaseOptComparedUIString(this rdItem baseItem, rdItem compItem)
        {
            // When both arguments are the same reference, there is nothing to compare, so the
            // plain list is returned without difference markup.
            if (baseItem == compItem)
            {
                return ToBaseOptUIString(baseItem);
            }

            List<ItemOptionItem.InitData> dataList = new List<ItemOptionItem.InitData>();
            if (baseItem.Parts == eParts.WEAPON)
            {
                float minATK = compItem.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float maxATK = compItem.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;

                float bMinATK = baseItem.BaseOpt.Find(r => r.Kind == eOption.MINATK).Value;
                float bMaxATK = baseItem.BaseOpt.Find(r => r.Kind == eOption.MAXATK).Value;

                var info = new ItemOptionItem.InitData();
                info.szKind = string.Format("{0}", Singleton<LanguageManager>.instance.Get(eOption.ATK.ToString()));
                // The value shows compItem's absolute range followed by the signed min and max
                // differences in parentheses.
                info.szValue = string.Format("{0}~{1} ({2}~{3})", minATK, maxATK,
                    ComparedString(minATK, bMinATK), ComparedString(maxATK, bMaxATK));
                dataList.Add(info);

                var crtOpt = compItem.BaseOpt.Find(r => r.Kind == eOption.CriticalRate);
                var bCrtOpt = baseItem.BaseOpt.Find(r => r.Kind == eOption.CriticalRate);
                info = crtOpt.ToUIStringData();
                // The critical difference is formatted to two decimals and appended to the value
                // text that ToUIStringData built.
                info.szValue += string.Format(" ({0})", ComparedString(crtOpt.Value, bCrtOpt.Value, "{0:0.00}"));
                dataList.Add(info);
            }
            else
            {
                foreach (var opt in compItem.BaseOpt)
                {
                    var info = opt.ToUIStringData();
                    if (baseItem.BaseOpt != null)
                    {
                        var bOpt = baseItem.BaseOpt.Find(r => r.Kind == opt.Kind);
                        // Unlike ToComparedUIString, a base option the reference lacks gets no
                        // difference at all instead of being compared against 0.
                        if (bOpt != null)
                            info.szValue += string.Format(" ({0})", ComparedString(opt.Value, bOpt.Value, "{0:0.00}"));
                    }

                    dataList.Add(info);
                }

                if (baseItem.BaseOpt != null)
                {
                    // Options only on the reference are added as grey rows with a red negative
                    // value.
                    foreach (var opt in baseItem.BaseOpt)
                    {
                        var compOpt = compItem.BaseOpt.Find(r => r.Kind == opt.Kind);
                        if (compOpt == null)
                        {
                            var info = new ItemOptionItem.InitData();
                            info.szKind = string.Format("<color=grey>{0}</color>", Singleton<LanguageManager>.instance.Get(opt.Kind.ToString()));
                            info.szValue = string.Format("<color=red>-{0}</color>", opt.Value);
                            dataList.Add(info);
                        }
                    }
                }
            }

            return dataList;
        }

        public static List<ItemOptionItem.InitData> ToAddedOptComparedUIString(this rdItem baseItem, rdItem compItem)
        {
            // Same-reference shortcut as in ToBaseOptComparedUIString, returning the plain
            // add-option rows with set tiers.
            if (baseItem == compItem)
            {
                return ToAddOptUIString(baseItem);
            }

            List<ItemOptionItem.InitData> dataList = new List<ItemOptionItem.InitData>();
            foreach (var opt in compItem.AddOpts)
            {
                var info = opt.ToUIStringData();
                // Set-grade rows are marked not comparable by ToUIStringData, so they never get a
                // difference appended.
                if (baseItem.AddOpts != null && info.isCompareable)
                {
                    var bOpt = baseItem.AddOpts.Find(r => r.Kind == opt.Kind);
                    if (bOpt != null)
                    {
                        // Kinds whose enum name contains "Rate" compare to two decimals. Other
                        // kinds use the default number format.
                        if (bOpt.Kind.ToString().Contains("Rate"))
                        {
                            info.szValue += string.Format(" ({0})", ComparedString(opt.Value, bOpt.Value, "{0:0.00}"));
                        }
                        else
                        {
                            info.szValue += string.Format(" ({0})", ComparedString(opt.Value, bOpt.Value));
                        }
                    }
                }
                dataList.Add(info);
                if (opt.Kind.ToOptGrade() == eOptGrade.Set)
                {
                    // Set tiers are expanded from compItem, so the green and grey marks reflect
                    // the shown item.
                    dataList.AddRange(compItem.ExtractSetOption());
                }
            }

            if (baseItem.AddOpts != null)
            {
                // Add options only on the reference are added as losses, after all of compItem's
                // rows and set tiers.
                foreach (var opt in baseItem.AddOpts)
                {
                    var compOpt = compItem.AddOpts.Find(r => r.Kind == opt.Kind);
                    if (compOpt == null)
                    {
                        var info = new ItemOptionItem.InitData();
                        info.szKind = string.Format("<color=grey>{0}</color>", Singleton<LanguageManager>.instance.Get(opt.Kind.ToString()));
                        info.szValue = string.Format("<color=red>-{0}</color>", opt.Value);
                        dataList.Add(info);
                    }
                }
            }

            return dataList;
        }

        public static bool isLocked(this rdItem item)
        {
            // Lock state is held by Global, so this and SetLock only forward the item.
            return Singleton<Global>.instance.isItemLocked(item);
        }

        public static void SetLock(this rdItem item, bool bLock)
        {
            Singleton<Global>.instance.SetItemLock(item, bLock);
        }

        public static bool isNew(this rdItem item)
        {
            // State is keyed by slot, not by item. The first query for a slot records it as new
            // and returns true, and later queries return the stored flag until SetOld clears it.
            if (Singleton<Global>.instance.InventorySlotState.ContainsKey(item.Slot))
                return Singleton<Global>.instance.InventorySlotState[item.Slot];
            else
                Singleton<Global>.instance.InventorySlotState[item.Slot] = true;
            return true;
        }
        public static void SetOld(this rdItem item)
        {
            // Marks the slot as seen, so later isNew calls for that slot return false.
            Singleton<Global>.instance.InventorySlotState[item.Slot] = false;
        }

        public static float GetOptionValue(this Dictionary<eOption, fmCommon.Battle.fmOption> dic, eOption opt)
        {
            // opt must be a key of dic, or the indexer throws KeyNotFoundException.
            float value = dic[opt].Value;
            switch (opt)
            {
                // Each of these four damage rates is scaled by its matching _PLUS entry read as a
                // percent: value times (1 + plus / 100). That _PLUS key must also be present, and
                // every other kind returns its raw value.
                case eOption.DMG_DIFF_ATTACK_RATE:
                    value *= (1 + dic[eOption.DMG_DIFF_ATTACK_RATE_PLUS].Value / 100);
                    break;
                case eOption.DMG_DIFF_HITED_RATE:
                    value *= (1 + dic[eOption.DMG_DIFF_HITED_RATE_PLUS].Value / 100);
                    break;
                case eOption.DMG_SAME_ATTACK_RATE:
                    value *= (1 + dic[eOption.DMG_SAME_ATTACK_RATE_PLUS].Value / 100);
                    break;
                case eOption.DMG_SAME_HITED_RATE:
                    value *= (1 + dic[eOption.DMG_SAME_HITED_RATE_PLUS].Value / 100);
                    break;
            }
            return value;
        }

        public static string GetOptionRange(this eOption opt, rdItem parentItem, bool bIncludeEpicOpt = true)
        {
            // The last argument is true when Beyond is ANCIENT or any value numbered above it.
            float min = Formula.theOptRangeDisplayer.GetValue(parentItem.Lv, 
                opt,
                Formula.eMinMax.MIN, parentItem.Beyond >= eBeyond.ANCIENT);
            // Asks the range displayer for the lowest and highest roll at the parent item's level,
            // with the same Beyond flag as the minimum.
            float max = Formula.theOptRangeDisplayer.GetValue(parentItem.Lv,
                opt,
                Formula.eMinMax.MAX, parentItem.Beyond >= eBeyond.ANCIENT);

            // Kinds whose enum name contains "Rate" show as percents. Example: min 1 and max 5
            // give "(1% ~ 5%)", and otherwise "(1 ~ 5)".
            if (opt.ToString().Contains("Rate"))
                return string.Format("({0}% ~ {1}%)",
                    min,
                    max);
            else
                return string.Format("({0} ~ {1})",
                    min,
                    max);
        }

        public static string GetBaseOptionRange(this eOption opt, rdItem parentItem)
        {
            // Same as GetOptionRange, but asks GetBaseValue for the base-option range instead of
            // the added-option one.
            float min = Formula.theOptRangeDisplayer.GetBaseValue(parentItem.Lv,
                opt,
                Formula.eMinMax.MIN, parentItem.Beyond >= eBeyond.ANCIENT);
            float max = Formula.theOptRangeDisplayer.GetBaseValue(parentItem.Lv,
                opt,
                Formula.eMinMax.MAX, parentItem.Beyond >= eBeyond.ANCIENT);

            if (opt.ToString().Contains("Rate"))
                return string.Format("({0}% ~ {1}%)",
                    min,
                    max);
            else
                return string.Format("({0} ~ {1})",
                    min,
                    max);
        }

        public static UnityEngine.Sprite GetIcon(this fmCommon.eReward mr, bool big = false)
        {
            string file = string.Empty;
            // Gold, ruby and magic stone have a large variant chosen by big, while the other
            // listed kinds ignore it. An unlisted kind leaves the name empty and still calls
            // GetUISprite.
            switch (mr)
            {
                case fmCommon.eReward.item:
                    file = "ui_icon_item";
                    break;
                case fmCommon.eReward.GOLD:
                    file = big == true ? "Icon_b_gold" : "ui_icon_gold";
                    break;
                case fmCommon.eReward.RUBY:
                    file = big == true ? "Icon_b_ruby" : "ui_icon_ruby";
                    break;
                case fmCommon.eReward.magicStone:
                    file = big == true ? "Icon_b_istone" : "istone_01";
                    break;
                case fmCommon.eReward.Exp:
                    file = "ui_icon_medal_01";
                    break;
                case fmCommon.eReward.ComeBackReward:
                    file = "Icon_b_reset";
                    break;
                case fmCommon.eReward.secretStoneKey:
                    file = "secret_key";
                    break;
            }
            return Singleton<SpriteManager>.instance.GetUISprite(file);
        }

        public static UnityEngine.Sprite GetImage(this fmCommon.fmDataMonster mon)
        {
            // Passes the monster's image name from its table row to the monster sprite lookup.
            return Singleton<SpriteManager>.instance.GetMonSprite(mon.m_strImage);
        }

        public static string GetFullName(this fmCommon.fmDataMonster mon, int level = 0)
        {
            string[] sz = { string.Empty,
                "<color=white>{0} {1}</color>", 
                "<color=yellow>{0} {1}</color>", 
                "<color=red>{0} {1}</color>" };
            // A level of 0 means the monster's table level is used. Any other value overrides it.
            int nLv = level == 0 ? mon.m_nLv : level;
            string fullName = string.Format("Lv.{0} ", nLv);
            // The localized trait is appended directly after "Lv.N ", except for Common monsters.
            if (mon.m_eTrait != eTrait.Common)
                fullName += Singleton<LanguageManager>.instance.Get("eTrait." + mon.m_eTrait.ToString());

            // m_eRareLv picks the colour: 1 white, 2 yellow, 3 red. A value above 3 is past the
            // array end and throws IndexOutOfRangeException.
            return string.Format(sz[mon.m_eRareLv], fullName, Singleton<LanguageManager>.instance.Get(mon.m_strNameCode));
        }

        public static string ToUIString(this fmCommon.eElement em)
        {
            string[] colStr = new string[]{ "<color=#d6d6d6>{0}</color>",
                "<color=#ff7800>{0}</color>",
                "<color=#49defd>{0}</color>",
                "<color=#7efc0f>{0}</color>"
                };
            // The element's int value indexes the four colour formats, so only values 0 to 3 are
            // valid. The text is the localized "eElement.<name>" entry.
            return string.Format(colStr[(int)em], Singleton<LanguageManager>.instance.Get("eElement." + em.ToString()));
        }

        public static UnityEngine.Sprite GetIcon(this fmCommon.eElement em)
        {
            // The sprite name is built from the element's int value. Example: value 2 gives
            // "icon_element_2".
            string file = string.Format("icon_element_{0}", (int) em);

            return Singleton<SpriteManager>.instance.GetUISprite(file);
        }

        public static string ToUIString(this fmCommon.eLevel lv)
        {
            // Global's colour table supplies the format string itself, indexed by the level's int
            // value, and the localized level name fills its {0}.
            return string.Format( Singleton<Global>.instance.szLevelColor[(int)lv],
                Singleton<LanguageManager>.instance.Get("eLevel." + lv.ToString()));
        }

        public static string GetFullName(this fmCommon.fmDataExplore map)
        {
            return string.Empty;
        }

        public static UnityEngine.Sprite GetIcon(this fmCommon.eFinance fin)
        {
            string file = string.Empty;
            // Each listed currency has one fixed sprite name. Any other value leaves the name
            // empty and still calls GetUISprite.
            switch (fin)
            {
                case eFinance.gold:
                    file = "ui_icon_gold";
                    break;
                case eFinance.food:
                    file = "ui_icon_nation_01";
                    break;
                case eFinance.ruby:
                    file = "ui_icon_ruby";
                    break;
                case eFinance.magicStone:
                    file = "istone_01";
                    break;
                case eFinance.dragonHeart:
                    file = "icon_dragonheart";
                    break;
                case eFinance.redMark:
                    file = "icon_mark";
                    break;
            }
            return Singleton<SpriteManager>.instance.GetUISprite(file);
        }

        public static List<ObtainRewardTextItem.InitData> ToInitDataList(this fmCommon.fmDiscoveryRs rs)
        {
            // The list always holds five entries in fixed order (Exp, GOLD, RUBY, magicStone,
            // secretStoneKey), including entries whose amount is zero.
            List<ObtainRewardTextItem.InitData> list = new List<ObtainRewardTextItem.InitData>();
            ObtainRewardTextItem.InitData data = new ObtainRewardTextItem.InitData();
            data.type = eReward.Exp;
            data.value = rs.Exp;
            list.Add(data);

            data = new ObtainRewardTextItem.InitData();
            data.type = eReward.GOLD;
            data.value = rs.Gold;
            list.Add(data);

            data = new ObtainRewardTextItem.InitData();
            data.type = eReward.RUBY;
            data.value = rs.Ruby;
            list.Add(data);

            data = new ObtainRewardTextItem.InitData();
            data.type = eReward.magicStone;
            data.value = rs.Stone;
            list.Add(data);

            data = new ObtainRewardTextItem.InitData();
            data.type = eReward.secretStoneKey;
            data.value = rs.SCKey;
            list.Add(data);

            return list;
        }

        public static List<eOption> GetActiveSET(this fmCommon.Battle.fmAbility ab)
        {
            // Each of the fifteen set fields adds its option when it is positive, in the fixed
            // order of the checks below. Zero or negative fields are left out.
            List<eOption> opts = new List<eOption>();

            if(ab.SETAttack > 0)
                opts.Add(eOption.SETAttack);
            if(ab.SETExpRate > 0)
                opts.Add(eOption.SETExpRate);
            if(ab.SETExtraStone > 0)
                opts.Add(eOption.SETExtraStone);
            if(ab.SETFindMagicItemRate > 0)
                opts.Add(eOption.SETFindMagicItemRate);
            if(ab.SETLuck > 0)
                opts.Add(eOption.SETLuck);
            if(ab.SETPoison > 0)
                opts.Add(eOption.SETPoison);
            if(ab.SETFire > 0)
                opts.Add(eOption.SETFire);
            if(ab.SETIce > 0)
                opts.Add(eOption.SETIce);
            if(ab.SETNature > 0)
                opts.Add(eOption.SETNature);
            if(ab.SETNone > 0)
                opts.Add(eOption.SETNone);
            if(ab.SETThorn > 0)
                opts.Add(eOption.SETThorn);
            if(ab.SETRecovery > 0)
                opts.Add(eOption.SETRecovery);
            if(ab.SETHP > 0)
                opts.Add(eOption.SETHP);
            if(ab.SETBurn > 0)
                opts.Add(eOption.SETBurn);
            if(ab.SETFreeze > 0)
                opts.Add(eOption.SETFreeze);

            return opts;
        }

        public static object[] ToMissionParams(this Dictionary<object, object> dic)
        {
            List<object> list = new List<object>();
            // Flattens the dictionary into alternating key and value in its enumeration order.
            // Example: {a:1, b:2} gives [a, 1, b, 2], and an empty dictionary gives an empty
            // array.
            foreach(var item in dic)
            {
                list.Add(item.Key);
                list.Add(item.Value);
            }
            return list.ToArray();
        }


    }
}
