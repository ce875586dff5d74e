/*
 * Declares the value sets used around upgrades: upgrade choices, combinable reset targets, rule
 * outcomes, rule timing and actions, note severity and sort orders.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace Windows_C_Form
{
	public enum UpgradeDlgResult
	{
		FirmwareUpgradeManually = 3,
		FirmwareUpgradeAuto = 2,
		ApplicationUpgrade = 1,
		NoUpgrade = 0
	}
	/// <summary>
	/// Each member is its own bit, so values combine with |; Chip | Logs is 20, and None (0) means
	/// no bit is set.
	/// </summary>
	[Flags]
	public enum ResetType
	{
		None = 0,
		Device = 32,
		Chip = 16,
		Airspaces = 8,
		Logs = 4,
		PilotData = 2,
		Settings = 1
	}
	/// <summary>
	/// Success is 0, so a default UpgradeRuleResult reads as Success.
	/// </summary>
	public enum UpgradeRuleResult
	{
		CancelUpgrade = 1,
		Success = 0
	}
	public enum UpgradeRuleSchedule
	{
		AfterUpgrade = 1,
		BeforeUpgrade = 0
	}
	public enum UpgradeRuleAction
	{
		DeviceReset = 7,
		FactoryReset = 6,
		ClearAirspaces = 5,
		ClearPilotData = 4,
		ClearLogbook = 3,
		ClearTracklogs = 2,
		UpgradeConfirmMessage = 1,
		InfoMessage = 0
	}
	/// <summary>
	/// Severity of an update note in versions.xml (note_severity, any case); a note without one
	/// is Info.
	/// </summary>
	public enum UpdateNoteSeverity
	{
		Info,
		Warning,
		Critical
	}
	public enum SortByEnum
	{
		SortByIdx = 3,
		SortByNum = 2,
		SortByDateDesc = 1,
		SortByDateAsc = 0
	}
}
