/*
 * Option menu with no behaviour beyond its animated menu base.
 */
using UnityEngine;

public class OptionMenu : AnimationMenuBase {
	public OptionMenu() {
	}
}
