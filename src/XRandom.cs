/*
 * Derives a number from the current clock ticks, so calls within the same tick return the same
 * value; the min overload raises low results to min.
 */
using UnityEngine;
using System;

/// <summary>
/// 유니티 랜덤을 대체할 랜덤 (로딩시 매번 고정된 값을 출력 : 개발자의 의도된 실행)
/// </summary>
public class XRandom {
	public static int Get(int max)
	{
		long nTime = DateTime.Now.Ticks % 32749;
		nTime = (nTime * 32719 + 3) % 32749;
		return (int)nTime % max;
	}
	
	public static int Get(int min, int max)
	{
		int rand = Get(max);
		return Mathf.Max(rand, min);
	}
}
