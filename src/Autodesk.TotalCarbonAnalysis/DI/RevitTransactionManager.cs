using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.TotalCarbonAnalysis.Domain.RevitWrappers;

namespace Autodesk.TotalCarbonAnalysis.DI;

/// <summary>
/// Holds at most one open transaction group at a time; End or Dispose must close it before Start
/// can be called again.
/// </summary>
public class RevitTransactionManager : IDisposable
{
	private TransactionGroup? _transactionGroup;
	private bool _disposed;

	/// <summary>
	/// Gets a value indicating whether a transaction is currently active.
	/// </summary>
	public bool IsStarted => _transactionGroup?.GetStatus() == TransactionStatus.Started;

	/// <summary>
	/// Starts a new transaction group with the specified command name.
	/// </summary>
	/// <param name="document">The Revit document where transactions will take place.</param>
	/// <param name="commandName">Name of the command.</param>
	/// <returns>True if the transaction was successfully started, otherwise false.</returns>
	/// <exception cref="ArgumentNullException">Thrown when the document is null.</exception>
	/// <exception cref="ArgumentException">Thrown when command name is null or empty.</exception>
	/// <exception cref="InvalidOperationException">Thrown when a transaction is already active.</exception>
	public bool Start(Document document, string commandName)
	{
		if (document is null)
		{
			throw new ArgumentNullException(nameof(document));
		}

		if (string.IsNullOrEmpty(commandName))
		{
			throw new ArgumentException("Command name cannot be null or empty.", nameof(commandName));
		}

		// A leftover group object, even one no longer in the Started state, blocks a new Start
		// until End or Dispose clears it.
		if (_transactionGroup != null || IsStarted)
		{
			throw new InvalidOperationException("A transaction group is already active. Call End first.");
		}

		_transactionGroup = new TransactionGroup(document, commandName);
		TransactionStatus status = _transactionGroup.Start();
		// A group that fails to reach Started is still kept, so a failed Start must be followed by
		// End or Dispose before retrying.
		return status == TransactionStatus.Started;
	}

	/// <summary>
	/// Determines whether the transaction should be committed or rolled back.
	/// </summary>
	/// <param name="result">The result of the operation that was executed.</param>
	/// <returns>True if the transaction was successful (committed or rolled back), otherwise false.</returns>
	public bool End(CommandResult result)
	{
		// Any result other than Succeeded, including Failed, rolls back the grouped changes.
		if (result == CommandResult.Succeeded)
		{
			return Commit();
		}

		return Rollback();
	}

	/// <summary>
	/// Commits the current transaction group.
	/// </summary>
	/// <returns>True if the commit was successful, otherwise false.</returns>
	private bool Commit()
	{
		if (_transactionGroup == null || _transactionGroup.GetStatus() != TransactionStatus.Started)
		{
			_transactionGroup?.Dispose();
			_transactionGroup = null;
			return false;
		}

		// Assimilate merges the inner transactions into one undo entry named after the command.
		TransactionStatus status = _transactionGroup.Assimilate();
		// The group is disposed and cleared whether or not the commit reached Committed, so End
		// can only act once per Start.
		_transactionGroup.Dispose();
		_transactionGroup = null;
		return status == TransactionStatus.Committed;
	}

	/// <summary>
	/// Rolls back the current transaction group.
	/// </summary>
	/// <returns>True if the rollback was successful, otherwise false.</returns>
	private bool Rollback()
	{
		if (_transactionGroup == null || _transactionGroup.GetStatus() != TransactionStatus.Started)
		{
			_transactionGroup?.Dispose();
			_transactionGroup = null;
			return false;
		}

		TransactionStatus status = _transactionGroup.RollBack();
		_transactionGroup.Dispose();
		_transactionGroup = null;
		return status == TransactionStatus.RolledBack;
	}

	/// <summary>
	/// Releases resources used by the transaction manager.
	/// </summary>
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Frees any unmanaged resources owned by the transaction manager.
	/// </summary>
	/// <param name="disposing">Whether or not being disposed directly (as opposed to by the finalizer).</param>
	protected virtual void Dispose(bool disposing)
	{
		if (_disposed)
		{
			return;
		}

		// Only direct disposal touches the Revit group; the finalizer path leaves managed Revit
		// objects alone.
		if (disposing && _transactionGroup != null)
		{
			// If still active, roll back to ensure clean state
			if (_transactionGroup.GetStatus() == TransactionStatus.Started)
			{
				_transactionGroup.RollBack();
			}

			_transactionGroup.Dispose();
			_transactionGroup = null;
		}

		_disposed = true;
	}
}
