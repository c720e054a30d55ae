/*
 * Serializable record of one sprite packer step: adding or removing a sprite, with its resource
 * and sprite info.
 */
using UnityEngine;
using System;

namespace SimpleSpritePacker
{
	[System.Serializable]
	public class SPAction
	{
		public enum ActionType
		{
			Sprite_Add,
			Sprite_Remove,
		}
		public ActionType actionType;

		public UnityEngine.Object resource;

		public SPSpriteInfo spriteInfo;
	}
}
