/*
 * Declares four serializable enums that act as option sets, holding only named values.
 */
using System;

[Serializable]
public enum FeatureType {
	Mountains,
	Hills,
	Plateaus
}
[Serializable]
public enum PathWrapMode {
	Clamp,
	Repeat,
	PingPong
}
[Serializable]
public enum PositionMode {
	Segment,
	Distance
}
[Serializable]
public enum TangentsMode {
	Cardinal,
	TCB
}
