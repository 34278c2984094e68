namespace TALNENOR.DOT.WRS.Model
{
	/// <summary>
	/// Values of a data object's RecordState.
	/// </summary>
	public static class RecordState
	{
		/// <summary>
		/// Freshly loaded from the database.
		/// </summary>
		public const int Current = 1;
	}
}
