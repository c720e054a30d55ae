/*
 * Sell-quantity popup. Init reads the item count, currency and unit price from param.data. A
 * slider calls OnAmountChange to pick a quantity, and OnConfirm passes that amount to the confirm
 * callback before closing.
 */
using UnityEngine;
using UnityEngine.UI;
using fmCommon;

public class SellAmountPopup : PopupWindow
{
	public Text contents;
	public Text textAmount;
	public Text btnText;
	public Text textCost;

	int amount,amountmax,eachPrice;
	eFinance costFinance;

	public override void Init (PopupManager.PopupWindowParams param)
	{
		base.Init (param);

		contents.text = param.contents;

		// data must be an int array of at least three values: the maximum amount, an eFinance
		// value and the price of each.
		int[] datas = (int[])param.data;
		amountmax = amount = datas[0];
		costFinance = (eFinance)datas [1];
		eachPrice = datas [2];

		if (!string.IsNullOrEmpty (param.confirmBtnText)) {
			btnText.text = param.confirmBtnText;
		}

		textAmount.text = string.Format ("{0}/{0}", amount);
		textCost.text = string.Format ("{0} {1}", costFinance.ToString(), amount * eachPrice);
	}

	public override void OnConfirm ()
	{
		if (parameters.onConfirmEvent != null)
			parameters.onConfirmEvent (amount);

		OnClosed ();
	}

	public void OnAmountChange( float value )
	{
		// value is a fraction from 0 to 1, truncated toward zero: with 7 items at 0.5, amount is 3
		// and the cost is 3 × eachPrice.
		amount = (int)(amountmax * value);

		textAmount.text = string.Format ("{0}/{1}", amount, amountmax);
		textCost.text = string.Format ("{0} {1}", costFinance.ToString(), amount * eachPrice);
	}
}
