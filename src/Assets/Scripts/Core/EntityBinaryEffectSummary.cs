/*
 * Pairs a binary effect type with the time at which it expires.
 */
using System;
using Util;

namespace Assets.Scripts.Core
{
	public struct EntityBinaryEffectSummary
	{
		public EEntityBinaryEffectType Type;

		public float ExpireTime;
	}
}
