using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALLATO.FileSystem;
using ALLATO.FileSystem.Enums;
using Xunit;

namespace ALLATO.Tests.FileSystem
{
	[Collection("FileSystem")]
	public class TransactionTests : IDisposable
	{
		private readonly IFileSystem m_fileSystem;
		private readonly string m_root = Path.Combine(Path.GetTempPath(), "fs-ops-" + Guid.NewGuid().ToString("N"));

		public TransactionTests(FileSystemFixture fixture)
		{
			m_fileSystem = fixture.FileSystem;
			Directory.CreateDirectory(Path.Combine(m_root, "src"));
			Directory.CreateDirectory(Path.Combine(m_root, "dst"));
			foreach (string name in new[] { "one.txt", "two.txt", "three.txt" })
				File.WriteAllText(Path.Combine(m_root, "src", name), name);
			// dst already has one.txt, holding "old", so copying src/one.txt runs into a name
			// conflict.
			File.WriteAllText(Path.Combine(m_root, "dst", "one.txt"), "old");
		}

		public void Dispose() => Directory.Delete(m_root, true);

		/// <summary>
		/// Joins the parts under the test's root folder.
		/// </summary>
		private string P(params string[] parts) => Path.Combine(new[] { m_root }.Concat(parts).ToArray());

		[Fact]
		public void Copies_moves_and_deletes_in_transactions()
		{
			var progress = new List<int>();
			var conflicts = new List<string>();
			IFileSystemOperationResult copied = m_fileSystem.Copy(
				WorkList.Of(new Operation(P("src", "one.txt"), P("dst", "one.txt")), new Operation(P("src", "two.txt"), P("dst", "two.txt"))),
				CancellationToken.None,
				progressHandler: args => progress.Add(args.FinishedTransactions),
				nameConflictHandler: args =>
				{
					conflicts.Add(args.AffectedItemDestination);
					// A custom name keeps the existing file and copies the source to one-copy.txt.
					args.ResolvedPath = P("dst", "one-copy.txt");
					args.HandlerResponse = NameConflictHandlerResult.UseCustomName;
				});

			Assert.Equal(FileSystemOperationResult.ResultOk, copied.OverallOperationResult);
			Assert.Equal(new[] { P("dst", "one.txt") }, conflicts);
			Assert.Equal("old", File.ReadAllText(P("dst", "one.txt")));
			Assert.Equal("one.txt", File.ReadAllText(P("dst", "one-copy.txt")));
			Assert.Equal("two.txt", File.ReadAllText(P("dst", "two.txt")));
			// At least one progress report must arrive during the copy.
			Assert.NotEmpty(progress);

			var finished = new System.Collections.Concurrent.BlockingCollection<IAsyncOperationFinishedHandlerArgs>();
			// MoveAsync returns before the move is done; the test waits up to 10 s for the
			// finished handler.
			m_fileSystem.MoveAsync(
				WorkList.Of(new Operation(P("src", "three.txt"), P("dst", "three.txt"))),
				CancellationToken.None,
				finishedHandler: finished.Add);
			Assert.True(finished.TryTake(out IAsyncOperationFinishedHandlerArgs moved, 10000));
			Assert.True(moved.OperationSuceeded);
			Assert.False(File.Exists(P("src", "three.txt")));
			Assert.Equal("three.txt", File.ReadAllText(P("dst", "three.txt")));

			// A delete has no destination, so it is null.
			IFileSystemOperationResult deleted = m_fileSystem.Delete(WorkList.Of(new Operation(P("src", "two.txt"), null)), CancellationToken.None);
			Assert.Equal(FileSystemOperationResult.ResultOk, deleted.OverallOperationResult);
			Assert.False(File.Exists(P("src", "two.txt")));
		}

		[Fact]
		public void Hands_a_failed_copy_to_the_failure_callback()
		{
			var failures = new List<FileSystemOperationResult>();
			IFileSystemOperationResult result = m_fileSystem.Copy(
				WorkList.Of(new Operation(P("src", "missing.txt"), P("dst", "missing.txt"))),
				CancellationToken.None,
				failureHandler: args =>
				{
					failures.Add(args.Result);
					// Stops the whole work list at the first failure.
					return OperationFailureHandlerResult.BreakEverything;
				});

			// A missing source is reported once, as InvalidFiles, and the overall result is not
			// Ok.
			Assert.Equal(FileSystemOperationResult.InvalidFiles, Assert.Single(failures));
			Assert.NotEqual(FileSystemOperationResult.ResultOk, result.OverallOperationResult);
		}

		/// <summary>The caller's work list: one transaction per operation.</summary>
		internal class WorkList : IFileSystemSourceDestinationList
		{
			public static WorkList Of(params Operation[] operations) =>
				new WorkList { Transactions = operations.Select(o => (IFileSystemTransaction)new Transaction(o)).ToList() };

			public IEnumerable<IFileSystemTransaction> Transactions { get; private set; }
		}

		internal class Transaction : IFileSystemTransaction
		{
			/// <summary>
			/// Each transaction holds only its master operation, with no further sources or
			/// destinations.
			/// </summary>
			public Transaction(IFileSystemAtomicOperation master) => MasterOperation = master;
			public IFileSystemAtomicOperation MasterOperation { get; }
			public IEnumerable<IFileSystemAtomicOperation> OperationSourcesAndDestinations => Enumerable.Empty<IFileSystemAtomicOperation>();
			public bool MasterOperationExecutesFirst => true;
			public bool IsEmptyTransaction => false;
			public object Tag => null;
			public bool PerformSilent => true;
		}

		internal class Operation : IFileSystemAtomicOperation
		{
			public Operation(string source, string destination)
			{
				SourceFullPath = source;
				DestinationFullPath = destination;
			}
			public string SourceFullPath { get; }
			public string DestinationFullPath { get; }
			/// <summary>
			/// Nothing may be skipped or replaced without asking, so a name conflict always reaches
			/// the handler.
			/// </summary>
			public bool CanBeIgnored => false;
			public bool ForceReplaceOnNameConflict => false;
			public bool Skip => false;
		}
	}
}
