/*
 * Thinks every ThinkSpeed seconds, reusing one wait object, without sending any events.
 */
using System.Collections;
using UnityEngine;

public class WeatherEventProducer : ServerDirectorEventProducer
{
	public override IEnumerator Think()
	{
		var waiter = new WaitForSeconds(ThinkSpeed);
		while (true)
		{
			yield return waiter;
		}
	}
}
