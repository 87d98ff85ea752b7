namespace Assets.Scripts.Core
{
	public enum EVehicleAttachment
	{
		/// <summary>
		/// None is 0, so a default-initialized attachment reads as None, and the other members
		/// follow by position.
		/// </summary>
		None,
		RoachTripleDoors,
		RoachHeadlights,
		RoachSkullBar,
		Roach40GallonArmor,
		LargeTractorWheel,
		SmallCartWheel,
		DrumBrake,
		Light,
		GoatWheel,
		JudgeFront,
		JudgeBack,
		StasherFront,
		StasherBack,
		CowlingFront,
		CowlingBack,
		Engine,
		SharkweekBumper,
		SharkweekSide,
		SharkweekBack,
		SharkweekRoof,
		SharkweekFront,
		ChaserBumper,
		ChaserSide,
		ChaserBack,
		ChaserRoof,
		ChaserFront,
		Gearbox,
		FrontSeat
	}
}
