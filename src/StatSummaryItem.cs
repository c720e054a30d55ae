/*
 * Renders one row of a stat summary: an optional icon, a localized label and a formatted value for
 * a single option, all read from a shared option dictionary. Callers pass an InitData to
 * InitUIData, which stores it and marks the item dirty. DirtyUpdate then rebuilds the row through
 * CreateContents, which picks a renderer for the option kind. Options without their own case go to
 * either the set-grade formatter or the default formatter. Every renderer reads values with
 * GetOptionValue on InitData.ability, so a non-null InitData has to be supplied before the first
 * dirty update.
 */
using fmCommon.Battle;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using fmCommon;
using ExtensionMethods;

public class StatSummaryItem : GameBehaviour
{
    /// <summary>
    /// option picks which row is drawn, while ability supplies the values. Several rows read keys
    /// other than option itself: the attack row, for example, reads MinAttackStep, MaxAttackStep,
    /// BonusAttack and BonusAttackRate.
    /// </summary>
    public class InitData
    {
        public eOption option;
        public Dictionary<eOption, fmOption> ability;
    }
    public delegate void CreateContentDelegate();

    private Image imgIcon;
    private Text textKind;
    private Text textValue;
    private InitData data;
    private readonly Vector2 WithIconPosition = new Vector2(87f, 0f);
    /// <summary>
    /// Rows without an icon move the label to this anchor so it takes over the icon's space.
    /// </summary>
    private readonly Vector2 NoIconPosition = new Vector2(50f, 0f);

    protected override void Awake()
    {
        base.Awake();
        
        // Looked up once here and shared by every renderer, so these child names must exist under
        // the item.
        imgIcon = FindComponentInChild<Image>("Image");
        textKind = FindComponentInChild<Text>("TextKind");
        textValue = FindComponentInChild<Text>("TextValue");
    }

    public override void InitUIData(object obj)
    {
        // An argument that is not an InitData leaves data null, and the next CreateContents would
        // then throw on data.option.
        data = obj as InitData;

        // Nothing is drawn here; the row is built later in DirtyUpdate.
        SetDirty(true);
    }

    protected override void DirtyUpdate()
    {
        CreateContents();
    }

    void CreateContents()
    {
        // One renderer per option kind. The four Ancient kinds share a single renderer that
        // receives the option as a parameter and reads its value under that key.
        switch (data.option)
        {
            case eOption.NONE:
                {
                    CreateEmptySpace();
                }
                break;
            case eOption.Attack:
                {
                    CreateContentsAtkOption();
                }
                break;
            case eOption.Defenese:
                {
                    CreateContentsDefOption();
                }
                break;
            case eOption.Hp:
                {
                    CreateContentsHpOption();
                }
                break;
            case eOption.PrimaryElement:
                {
                    CreateContentsElementOption();
                }
                break;
            case eOption.Pspeed:
                {
                    CreateContentsAtkSpdOption();
                }
                break;
            case eOption.ExtraChance:
                {
                    CreateContentsExtraChanceOption();
                }
                break;
            case eOption.CrushBlow:
                {
                    CreateContentsCrushBlowOption();
                }
                break;
            case eOption.PlusSetItemRate:
                {
                    CreateContentsPlusSetOption();
                }
                break;
            case eOption.AncientCA:
            case eOption.AncientWA:
            case eOption.AncientCD:
            case eOption.AncientWD:
                {
                    CreateContentsAncientOpt(data.option);
                }
                break;
            case eOption.DmgReduce:
                {
                    CreateContentsDMGReduce();
                }
                break;
            default:
                {
                    // Unlisted options are routed by grade: set-grade options get the green "+N
                    // Set" text, and all others get the generic formatter.
                    if (data.option.ToOptGrade() == eOptGrade.Set)
                    {
                        CreateContentsSetOption();
                    }
                    else
                    {
                        CreateContentsDefaultOption();
                    }
                }
                 
                    
                break;
        }
    }

    void CreateEmptySpace()
    {
        // NONE hides the icon and clears both texts, which leaves the row empty.
        imgIcon.enabled = false;

        textKind.text = string.Empty;
        textValue.text = string.Empty;
    }

    void CreateContentsAtkOption()
    {
        imgIcon.enabled = true;
        imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_attack");

        textKind.text = Singleton<LanguageManager>.instance.Get("token96");

        // min ~ max atk
        textValue.text = string.Format("{0}~{1}", data.ability.GetOptionValue(eOption.MinAttackStep), data.ability.GetOptionValue(eOption.MaxAttackStep));

        // bonus atk
        int bonusVal = (int)data.ability.GetOptionValue(eOption.BonusAttack);
        // The bonus is appended only when it is positive, and BonusAttackRate scales it as a
        // percentage before truncating to int. For example, bonus 40 with rate 25 gives (int)(40 *
        // 1.25) = 50, so a "12~18" range becomes "12~18(+50)" with the addition in green.
        if (bonusVal > 0)
        {
            // 보너스 공격력 비율
            float bonusRate = data.ability.GetOptionValue(eOption.BonusAttackRate);
            if (bonusRate > 0)
                bonusVal = (int)(bonusVal * (1f + (bonusRate / 100f)));

            textValue.text += string.Format("<color=#50ff2F>(+{0})</color>", bonusVal);
        }
    }
    void CreateContentsDefOption()
    {
        imgIcon.enabled = true;
        imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_defense");

        textKind.text = Singleton<LanguageManager>.instance.Get("token97");
        // Defense and HP rows show the raw stored value with the default float formatting.
        textValue.text = data.ability.GetOptionValue(eOption.Defenese).ToString();
    }
    void CreateContentsHpOption()
    {
        imgIcon.enabled = true;
        imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_hp");

        textKind.text = Singleton<LanguageManager>.instance.Get("token98");
        textValue.text = data.ability.GetOptionValue(eOption.Hp).ToString();
    }
    void CreateContentsElementOption()
    {
        imgIcon.enabled = false;

        // The label key is the enum name itself, so the language table needs an entry named after
        // each such option.
        textKind.text = Singleton<LanguageManager>.instance.Get(data.option.ToString());
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // The element is stored as a float option value and is cast through int to eElement before
        // ToUIString produces the text.
        textValue.text = ((eElement)(int)data.ability.GetOptionValue(eOption.PrimaryElement)).ToUIString();
    }
    void CreateContentsAtkSpdOption()
    {
        imgIcon.enabled = false;

        textKind.text = Singleton<LanguageManager>.instance.Get(data.option.ToString());
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        float atkSpd = data.ability.GetOptionValue(eOption.Pspeed);

        // 공격속도 비율 보너스
        float rate = data.ability.GetOptionValue(eOption.PspeedRate);
        // The rate is a percentage bonus applied only when it is positive. For example, speed 1.2
        // with rate 50 gives 1.8, which the two-decimal format shows as "1.80".
        if(rate > 0f)
            atkSpd *= (1f + (rate / 100f));

        textValue.text = string.Format("{0:0.00}", atkSpd);
    }

    void CreateContentsExtraChanceOption()
    {
        imgIcon.enabled = false;

        textKind.text = string.Format("<color=red>{0}</color>", Singleton<LanguageManager>.instance.Get(data.option.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // The stored value is truncated toward zero and shown without a unit.
        int chanceVal = (int)(data.ability.GetOptionValue(eOption.ExtraChance));

        textValue.text = string.Format("{0}", chanceVal);
    }

    void CreateContentsCrushBlowOption()
    {
        imgIcon.enabled = false;

        textKind.text = string.Format("<color=red>{0}</color>", Singleton<LanguageManager>.instance.Get(data.option.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // The stored value is truncated to int and then multiplied by the formula's
        // CrushingBlowRate. For example, 3 with a rate of 5 would show "15%".
        int blowDmg = ((int)data.ability.GetOptionValue(eOption.CrushBlow)) * Formula.theFormula.CrushingBlowRate;

        textValue.text = string.Format("{0}%", blowDmg);
    }

    void CreateContentsDMGReduce()
    {
        imgIcon.enabled = false;

        textKind.text = string.Format("<color=red>{0}</color>", Singleton<LanguageManager>.instance.Get(data.option.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // Truncated to int before the percent sign is added, so 12.7 shows as "12%".
        int dmgReduce = ((int)data.ability.GetOptionValue(eOption.DmgReduce));

        textValue.text = string.Format("{0}%", dmgReduce);
    }

    void CreateContentsPlusSetOption()
    {
        imgIcon.enabled = false;

        textKind.text = string.Format("<color=red>{0}</color>", Singleton<LanguageManager>.instance.Get(data.option.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // Truncated to int and prefixed with a plus sign.
        int setVal = ((int)data.ability.GetOptionValue(eOption.PlusSetItemRate));

        textValue.text = string.Format("+{0}", setVal);
    }

    // Add Ancient Option
    void CreateContentsAncientOpt(eOption opt)
    {
        imgIcon.enabled = false;

        // Ancient options use their own label color to stand apart from the red special options
        // and the green set options.
        textKind.text = string.Format("<color=#ff44ea>{0}</color>", Singleton<LanguageManager>.instance.Get(opt.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        int optionVal = (int)(data.ability.GetOptionValue(opt));

        textValue.text = string.Format("{0}%", optionVal);
    }

    void CreateContentsSetOption()
    {
        imgIcon.enabled = false;

        textKind.text = string.Format("<color=#50ff2F>{0}</color>", Singleton<LanguageManager>.instance.Get(data.option.ToString()));
        textKind.rectTransform.anchoredPosition = NoIconPosition;

        // The value is read under the option's own key, unlike the attack and element rows.
        int setVal = (int)data.ability.GetOptionValue(data.option);

        textValue.text = string.Format("+{0} Set",setVal);
    }

    void CreateContentsDefaultOption()
    {
        textKind.text = Singleton<LanguageManager>.instance.Get(data.option.ToString());

        eOption opt = data.option;
        // Relies on enum order: every value from ElementRegist1_0 through ElementAbsorb1_3 counts
        // as an elemental option and keeps an icon.
        if(opt >= eOption.ElementRegist1_0 && opt <= eOption.ElementAbsorb1_3)
        {
            imgIcon.enabled = true;

            // Resist and absorb options with the same suffix share an icon. Suffixes _0 to _2 map
            // to icon_element_1 to icon_element_3, and _3 maps to icon_element_0.
            switch(opt)
            {
                case eOption.ElementRegist1_0:
                case eOption.ElementAbsorb1_0:
                    imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_element_1");
                    break;
                case eOption.ElementRegist1_1:
                case eOption.ElementAbsorb1_1:
                    imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_element_2");
                    break;
                case eOption.ElementRegist1_2:
                case eOption.ElementAbsorb1_2:
                    imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_element_3");
                    break;
                case eOption.ElementRegist1_3:
                case eOption.ElementAbsorb1_3:
                    imgIcon.sprite = Singleton<SpriteManager>.instance.GetUISprite("icon_element_0");
                    break;
            
            }
        }
        else
        {
            imgIcon.enabled = false;
            textKind.rectTransform.anchoredPosition = NoIconPosition;
        }

        // Options whose enum name contains "Rate" are shown as one-decimal percentages, so 12.5
        // becomes "12.5%". Others show one decimal with no unit, so 3 becomes "3.0".
        var format = data.option.ToString().Contains("Rate") ? "{0:0.0}%" : "{0:0.0}";
        
        textValue.text = string.Format(format, data.ability.GetOptionValue(data.option));
    }

}
