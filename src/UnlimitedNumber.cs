/*
 * Stores arbitrarily large non-negative integers as decimal digit strings and renders them in
 * short notation. Arithmetic goes through the nested container, which splits the string into
 * 18-digit long limbs, least significant first. It computes limb by limb with carry or borrow,
 * then rejoins the limbs into a string that is wrapped in a new UnlimitedNumber. Subtraction is
 * clamped so results never go below zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnlimitedNumber
{
	/// <summary>
	/// Always holds the full digit string; the short forms are computed from it on demand.
	/// </summary>
	public string strNumber;
	public UnlimitedNumber(){}
	public UnlimitedNumber(string num)
	{
		Set(num);
	}
	
	/// <summary>
	/// Stores the full string and returns the short form without a decimal part.
	/// </summary>
	public string Set(string num)
	{
		strNumber = num;
		return ConvertExpression();
	}
	
	string ConvertExpression()
	{
		int iLength = strNumber.Length;
		string returnString = strNumber;
		// The empty loop rounds the length up to a multiple of 3, which picks the suffix group: 7
		// digits gives i = 9, and 13 digits gives i = 15.
		int i = 3;
		for(; iLength > i; i += 3){}
		switch(i)
		{
		case 3:
			break;
			
		case 6:
			break;
			
		case 9:
			// Keeps the leading 1 to 3 digits, so 1234567 becomes 1M.
			returnString = strNumber.Remove(iLength - 6);
			returnString += "M";
			break;
			
		case 12:
			returnString = strNumber.Remove(iLength - 9);
			returnString += "B";
			break;
			
		default:
			// From 13 digits up, suffixes are doubled letters starting at 'a' for i = 15. For
			// example, 1234567890123 keeps 1 digit and becomes 1aa, and i = 18 gives bb.
			returnString = strNumber.Remove(iLength - ((i/3 - 1) * 3));
			int rank = 97;
			rank += i/3 - 5;
			char rankChar = (char)rank;
			returnString = returnString + rankChar.ToString() + rankChar.ToString();
			break;
		}
		return returnString;
	}
	
	string ConvertExpressionIncludeDigit()
	{
		int iLength = strNumber.Length;
		string returnString = strNumber;
		int i = 3;
		for(; iLength > i; i += 3){}
		switch(i)
		{
		case 3:
			break;
			
		case 6:
			break;
			
		case 9:
			// Keeps two extra digits and puts the point before them, so 1234567 becomes 1.23M.
			returnString = strNumber.Remove(iLength - 4);
			returnString = returnString.Insert(returnString.Length - 2, ".");
			returnString += "M";
			break;
			
		case 12:
			returnString = strNumber.Remove(iLength - 7);
			returnString = returnString.Insert(returnString.Length - 2, ".");
			returnString += "B";
			break;
			
		default:
			// Drops two fewer digits than ConvertExpression, so 1234567890123 keeps 123 and
			// becomes 1.23aa.
			returnString = strNumber.Remove(iLength - ((i/3 - 1) * 3 - 2));
			returnString = returnString.Insert(returnString.Length - 2, ".");
			int rank = 97;
			rank += i/3 - 5;
			char rankChar = (char)rank;
			returnString = returnString + rankChar.ToString() + rankChar.ToString();
			break;
		}
		return returnString;
	}
	
	public override string ToString()
	{
		// Strings of up to 6 digits come back unchanged, with no suffix or point.
		return ConvertExpressionIncludeDigit();
	}
	
	
	public static UnlimitedNumber operator + (UnlimitedNumber c1, UnlimitedNumber c2)
	{
		// Each operand is re-split from its string on every operation, so no limb state is kept
		// between calls.
		UnlimitNumberContainer c1Container = new UnlimitNumberContainer(c1.strNumber);
		UnlimitNumberContainer c2Container = new UnlimitNumberContainer(c2.strNumber);
		UnlimitNumberContainer calcContainer = c1Container + c2Container;
		return new UnlimitedNumber(calcContainer.GetValue());
	}
	public static UnlimitedNumber operator - (UnlimitedNumber c1, UnlimitedNumber c2)
	{
		UnlimitNumberContainer c1Container = new UnlimitNumberContainer(c1.strNumber);
		UnlimitNumberContainer c2Container = new UnlimitNumberContainer(c2.strNumber);
		UnlimitNumberContainer calcContainer = c1Container - c2Container;
		return new UnlimitedNumber(calcContainer.GetValue());
	}
	
	public class UnlimitNumberContainer
	{
		/// <summary>
		/// One limb holds at most 18 decimal digits; over_value is the carry unit, 10^18.
		/// </summary>
		const long max_valid_value = 999999999999999999;
		const long over_value = 1000000000000000000;
		
		List<long> values = new List<long>();
		
		readonly int max_len = 18;
		public UnlimitNumberContainer(){}
		public UnlimitNumberContainer(string num)
		{
			doSeperate(num);
		}
		
		/// <summary>
		/// Cuts 18-digit chunks from the right end. A 20-digit string yields values[0] = its last
		/// 18 digits and values[1] = its first 2, unless those are zeros. An empty string yields no
		/// limbs, and long.Parse throws on non-digit characters.
		/// </summary>
		void doSeperate(string num)
		{
			int seperateNum = Mathf.Min(num.Length, max_len);
			while(seperateNum > 0)
			{
				values.Add(long.Parse(num.Substring(num.Length - seperateNum, seperateNum)));
				num = num.Remove(num.Length - seperateNum, seperateNum);
				seperateNum = Mathf.Min(num.Length, max_len);
			}
			DropZeroTopLimbs();
		}
		
		/// <summary>
		/// Zero limbs in front are dropped, so the limb count follows the magnitude and GetValue
		/// writes no leading zero.
		/// </summary>
		void DropZeroTopLimbs()
		{
			while(values.Count > 1 && values[values.Count - 1] == 0)
				values.RemoveAt(values.Count - 1);
		}
		
		public string GetValue()
		{
			string result = string.Empty;
			// A run of 18 zeros used to left-pad every limb except the most significant, so a
			// lower limb of 5 is written as 17 zeros followed by 5.
			string frontZero = string.Format("{0:D" + max_len + "}", 0);

			for(int i = values.Count - 1; i >= 0; --i)
			{
				string tmpVal = values[i].ToString();
				if(tmpVal.Length < max_len && i < values.Count - 1)
				{
					tmpVal = frontZero.Remove(frontZero.Length - tmpVal.Length) + tmpVal;
				}
				result += tmpVal;
			}

			return result;
		}
		
		// Equal, NotEqual
		public override bool Equals (object obj)
		{
			return this == obj;
		}

		#region maths
		public static UnlimitNumberContainer operator + (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			UnlimitNumberContainer resultNumber = new UnlimitNumberContainer();
			
			int iter = 0;
			long carry = 0;
			// The loop keeps running while a carry remains, adding a new top limb when the highest
			// limb overflows. Two limbs plus a carry sum to under 2*10^18, well inside the range
			// of long.
			for(int max = Mathf.Max(c1.values.Count, c2.values.Count); max > iter || 0 != carry; ++iter)
			{
				long left = 0, right = 0;
				if(c1.values.Count > iter)
				{
					left = c1.values[iter];
				}
				if(c2.values.Count > iter)
				{
					right = c2.values[iter];
				}
				
				long number = left + right + carry;
				carry = 0;
				if(number > max_valid_value)
				{
					carry = 1;
					number -= over_value;
				}
				
				resultNumber.values.Add(number);
			}
			return resultNumber;
		}
		
		public static UnlimitNumberContainer operator - (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			UnlimitNumberContainer resultNumber = new UnlimitNumberContainer();
			
			// When c1 is not larger, the result is a single zero limb, so subtraction never goes
			// negative.
			if(c1 <= c2)
			{
				resultNumber.values.Add(0);
				return resultNumber;
			}
			
			resultNumber.values = new List<long>(c1.values);
			for(int max = c2.values.Count, i = 0; i < max; ++i)
			{
				resultNumber.values[i] -= c2.values[i];
				// A negative limb borrows one from the next higher limb and adds 10^18 back.
				if(resultNumber.values[i] < 0)
				{
					resultNumber.values[i+1]--;
					resultNumber.values[i] += over_value;
				}
			}
			// A borrow can empty the top limb.
			resultNumber.DropZeroTopLimbs();
			return resultNumber;
		}
		
		public static bool operator == (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			if(c1.values.Count != c2.values.Count) 				return false;
			
			for(int i = 0; i < c1.values.Count; ++i)
			{
				if(c1.values[i] != c2.values[i]) 				return false;
			}
			return true;
		}
		
		public static bool operator != (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			if(c1.values.Count != c2.values.Count) 				return true;
			
			for(int i = 0; i < c1.values.Count; ++i)
			{
				if(c1.values[i] != c2.values[i]) 				return true;
			}
			return false;
		}

		public static bool operator > (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			// Limb count is compared first, which matches magnitude since no limb list keeps a zero
			// top limb.
			if(c1.values.Count > c2.values.Count) 				return true;
			else if(c1.values.Count < c2.values.Count) 			return false;
			int max = c1.values.Count;
			for(int i = max - 1; i >= 0; --i)
			{
				if(c1.values[i] > c2.values[i]) 				return true;
				else if(c1.values[i] < c2.values[i]) 			return false;
			}
			return false;
		}
		
		public static bool operator >= (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			if(c1.values.Count > c2.values.Count) 				return true;
			else if(c1.values.Count < c2.values.Count) 			return false;
			int max = c1.values.Count;
			bool isEqual = true;
			for(int i = max - 1; i >= 0; --i)
			{
				if(c1.values[i] > c2.values[i]) 				return true;
				else if(c1.values[i] < c2.values[i]) 			return false;
				else isEqual &= c1.values[i] == c2.values[i];
			}

			// isEqual == true
			if(isEqual) 											return true;
			return false;
		}

		public static bool operator < (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			if(c1.values.Count < c2.values.Count) 				return true;
			else if(c1.values.Count > c2.values.Count) 			return false;
			int max = c1.values.Count;
			for(int i = max - 1; i >= 0; --i)
			{
				if(c1.values[i] < c2.values[i]) 				return true;
				else if(c1.values[i] > c2.values[i]) 			return false;
			}
			return false;
		}

		public static bool operator <= (UnlimitNumberContainer c1, UnlimitNumberContainer c2)
		{
			if(c1.values.Count < c2.values.Count) 				return true;
			else if(c1.values.Count > c2.values.Count) 			return false;
			int max = c1.values.Count;
			bool isEqual = true;
			for(int i = max - 1; i >= 0; --i)
			{
				if(c1.values[i] < c2.values[i]) 				return true;
				else if(c1.values[i] > c2.values[i]) 			return false;
				else isEqual &= c1.values[i] == c2.values[i];
			}

			// isEqual == true
			if(isEqual) 											return true;
			return false;
		}
		#endregion
	}
}
