namespace ElriTec
{
	/// <summary>
	/// Log event handler delegate.
	/// </summary>
	public delegate void LogEventHandler(object sender, LogEventArgs e);

}
