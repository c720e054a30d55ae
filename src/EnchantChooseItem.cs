// 인챈트 옵션 새로 생성시 
// 옵션 정보
using fmCommon;
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class EnchantChooseItem : GameBehaviour {
    /// <summary>
    /// One selectable option row. optVal is an already formatted range string; purpose and item
    /// decide how the row is drawn.
    /// </summary>
    public class InitData {
        public fmCommon.eOption opt;
        public string optVal;
        public EnchantPurpose purpose;
        public rdItem item;
    }

    InitData data;
    Text szKind;
    Text szValue;
    Toggle toggle;

    protected override void Awake() {
        base.Awake();
        szKind = this.FindComponentInChild<Text>("szKind");
        szValue = this.FindComponentInChild<Text>("szValue");
        toggle = GetComponent<Toggle>();
    }

    public override void InitUIData(object obj) {
        data = obj as InitData;
        SetDirty(true);

    }

    /// <summary>
    /// The option's grade picks the colour. Impressive shows a red name and no value; Legend shows
    /// a green (#50ff2F) name and no value.
    /// </summary>
    protected override void DirtyUpdate() {
        fmCommon.eOptGrade grade = data.opt.ToOptGrade();
        if (grade == eOptGrade.Impressive) {
            szKind.text = "<color=red>" + Singleton<LanguageManager>.instance.Get(data.opt.ToString()) + "</color>";
            szValue.text = "";
        } else if (grade == eOptGrade.Legend) {
            szKind.text = "<color=#50ff2F>" + Singleton<LanguageManager>.instance.Get(data.opt.ToString()) + "</color>";
            szValue.text = "";
        } else {
            // For mythic crafting on a weapon, the options stand for elements. Fire, Water and
            // Wind map to their element names; any other option shows the name of eElement.NONE.
            if (data.purpose == EnchantPurpose.MythicCraft && data.item.Parts == eParts.WEAPON) {
                string kind;
                switch (data.opt) {
                    case eOption.MythicElement_Fire:
                        kind = eElement.FIRE.ToUIString();
                        break;
                    case eOption.MythicElement_Water:
                        kind = eElement.WATER.ToUIString();
                        break;
                    case eOption.MythicElement_Wind:
                        kind = eElement.WIND.ToUIString();
                        break;
                    default:
                        kind = eElement.NONE.ToUIString();
                        break;
                }
                szKind.text = kind;
                szValue.text = "";
            } else {
                // For all other rows, Rare uses orange (#ffb413), Mythic uses magenta (#ff44ea)
                // and every other grade uses white. The name and the value get the same rich-text
                // colour tag.
                var gradeColor = grade == eOptGrade.Rare ? "#ffb413" : (grade == eOptGrade.Mythic ? "#ff44ea" : "white");
                szKind.text = string.Format("<color={0}>{1}</color>", gradeColor, Singleton<LanguageManager>.instance.Get(data.opt.ToString()));
                szValue.text = string.Format("<color={0}>{1}</color>", gradeColor, data.optVal);
            }
        }
    }


    /// <summary>
    /// Only a toggle turning on sends a message; turning off sends nothing.
    /// </summary>
    public void OnToggleCurrent(bool check) {
        if (check) {
            // onSelectEnchantOption is found by name on this object and its ancestors;
            // EnchantPopup stores the option as its current choice.
            SendMessageUpwards("onSelectEnchantOption", data.opt);
        }
    }
}
