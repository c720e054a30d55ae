namespace fmCommon.Battle.Base
{
	/// <summary>
	/// One side of a fight, a lord or a monster. Rates are percent chances per turn.
	/// </summary>
	public class fmBattleUnit
	{
		public int MaxHp;
		public int MinAtk;
		public int MaxAtk;
		public int Def;

		/// <summary>A blow is a critical and deals double.</summary>
		public int CriRate;
		/// <summary>A second blow follows the first.</summary>
		public int ExtraRate;
		/// <summary>The first blow is a crushing blow and deals double.</summary>
		public int CrushRate;
		/// <summary>A stunning blow follows, and the other side loses its next attack.</summary>
		public int StunRate;

		/// <summary>Before each turn the other side loses this percent of its HP.</summary>
		public int Poison;
		/// <summary>Each turn a burning blow of this percent of the other side's HP follows.</summary>
		public int Burn;
		/// <summary>Chance of a freezing blow; the other side loses its next attack.</summary>
		public int Freeze;
		/// <summary>After a turn in which it was hurt, this percent of that damage goes back.</summary>
		public int Thorn;
		/// <summary>HP healed after each turn.</summary>
		public int Regen;
	}
}
