namespace Console.Common.DashUI {
	/// <summary>
	/// Declares no members, so implementing it adds no obligations.
	/// </summary>
	public interface IRBtnGroupBox {
	}
}
