namespace DSMon.Lib
{
	/// <summary>
	/// Marks a class that is carried as an XML command.
	/// </summary>
	public interface ICommand
	{
	}
}
