/*
 * Adds a person's face patterns to the face database and registers one face index per pattern in
 * the context's index storage. It returns early when the context is disabled, no analyzer is given
 * or the record limit is reached, and turns every failure into a result object.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

class AddPersonExecutor : FaceCommandExecutor
{
	protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand command, IEventContext context,
		IFaceAnalyzer faceIndexFactory)
	{
		try
		{
			if (context.IsDisabled)
			{
				return new PersonsCommandResult(true, true, null);
			}

			if (faceIndexFactory == null)
			{
				return new PersonsCommandResult(true, false, null);
			}

			if (faceIndexFactory.IsFaceCountLimited && IsPersonsCountExceed(context))
			{
				return new PersonsCommandResult(false, false, Localization.Strings.FaceRecognitionPlugin.LicenseCountExceed);
			}

			var c = (AddPersonCommand)command;
			var person = c.Person;
			// Indexes for all patterns are built before anything is written, so a failure on any
			// pattern returns without touching the database or the index storage.
			var faceIndexes = new List<IFaceIndex>();
			foreach (var facePattern in c.FacePatterns.Array)
			{
				try
				{
					IFaceIndex faceIndex;
					// A pattern without stored bytes gets a fresh index, and its compressed form
					// is written back into the pattern so the database save below stores it.
					if (facePattern.BinaryIndex.Bytes == null)
					{
						faceIndex = faceIndexFactory.CreateIndex(facePattern);
						facePattern.BinaryIndex = context.IndexSerializer.Compress(faceIndex);
					}
					else
					{
						faceIndex = context.IndexSerializer.Decompress(facePattern.BinaryIndex);
					}
					if (faceIndex == null)
					{
						LogManager.LogInfo("Не удалось создать индекс лица");
						return new PersonsCommandResult(true, false, null);
					}
					faceIndexes.Add(faceIndex);
				}
				catch (Exception ex)
				{
					LogManager.LogException(ex, "Не удалось создать индекс для модуля распознавания лиц");
					return new PersonsCommandResult(true, false, null);
				}
			}

			await context.FaceDatabaseProvider.AddPatternsAsync(person, c.FacePatterns);

			// Indexes are registered under the person's id only after the database save has
			// completed.
			foreach (var faceIndex in faceIndexes)
			{
				context.IndexStorage.AddIndex(faceIndex, person.Id);
			}
			
			return new PersonsCommandResult(false, false, null);
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, command.ToString());
			return new PersonsCommandResult(true, false, null);
		}
	}

	/// <summary>
	/// A negative value from GetRecordCount turns the check off; with a value of 10, ten existing
	/// records already count as exceeded because of the &gt;= comparison.
	/// </summary>
	private static bool IsPersonsCountExceed(IEventContext context)
	{
		var maxFaceCount = context.FaceDatabaseProvider.GetRecordCount();
		if (maxFaceCount < 0)
			return false;

		return context.FaceDatabaseProvider.GetRecords().Count >= maxFaceCount;
	}
}
