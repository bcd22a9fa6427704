using System;

namespace Talnotix.Common.Windows
{
	/// <summary>
	/// System power status.
	/// </summary>
	public struct SystemPowerStatus
	{
		/// <summary>
		/// AC電源接続状態を指定します。
		/// </summary>
		public ACLineStatus ACLineStatus;
		/// <summary>
		/// バッテリー充電状態を示したビット。
		/// </summary>
		public BatteryFlag BatteryFlag;
		/// <summary>
		/// 充電量（満充電状態：100）。
		/// </summary>
		public Byte BatteryLifePercent;
		/// <summary>
		/// 予約済み領域です。
		/// </summary>
		public Byte Reserved1;
		/// <summary>
		///  使用可能なバッテリー時間（秒）。
		/// </summary>
		public Int32 BatteryLifeTime;
		/// <summary>
		/// バッテリー フル充電時の使用可能時間 (秒)
		/// </summary>
		public Int32 BatteryFullLifeTime;
	}
}
