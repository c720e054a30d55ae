/*
 * Serializable entry that pairs a source asset with its packed sprite; the name prefers the target
 * sprite and the size prefers the source.
 */
using UnityEngine;

namespace SimpleSpritePacker
{
	[System.Serializable]
	public class SPSpriteInfo : System.IComparable<SPSpriteInfo>
	{
		public UnityEngine.Object source;
		public Sprite targetSprite;

		public string name {
			get {
				if (targetSprite != null)
					return targetSprite.name;
				if (source != null)
					return source.name;
				return string.Empty;
			}
		}

		/// <summary>
		/// Uses the source when one is set: a Texture2D's pixel size or a Sprite's rect. The target
		/// sprite is used only without a source, and any other source type gives zero.
		/// </summary>
		public Vector2 sizeForComparison {
			get {
				if (source != null) {
					if (source is Texture2D)
						return new Vector2( (source as Texture2D).width, (source as Texture2D).height );
					if (source is Sprite)
						return (source as Sprite).rect.size;
				}
				else if (targetSprite != null) {
					return targetSprite.rect.size;
				}
				return Vector2.zero;
			}
		}

		/// <summary>
		/// Sorts by name with string.CompareTo, which is culture-sensitive.
		/// </summary>
		public int CompareTo(SPSpriteInfo other)
		{
			return name.CompareTo (other.name);
		}
	}
}
