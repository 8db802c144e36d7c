/*
 * Seeds Unity's Random from Environment.TickCount after app start, so the sequence differs between
 * runs.
 */
using System;
using System.Collections;
using Syritro;
using UnityEngine;
using Random = UnityEngine.Random;

public class RandomSeeder : MonoBehaviour, IAppRunRoutineOnStart
{
	public IEnumerator AfterAppStart()
	{
		Random.InitState(Environment.TickCount);
		yield return null;
	}
}
