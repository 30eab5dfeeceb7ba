/*
 * Executes an update-person command: it turns each pattern into a face index, saves the patterns
 * through the database provider, then replaces the person's indexes in the index storage. Patterns
 * without index bytes get an index from the analyzer, compressed back onto the pattern, so the
 * saved patterns carry those bytes. Any failure is logged and returns a PersonsCommandResult with
 * flags true and false.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FaceRecognition;
using FaceRecognition.Commands;
using FaceRecognition.Common;

class UpdatePersonCommandHandler : FaceCommandExecutor
{
	protected override async Task<FaceCommandResult> ExecuteCommandAsync(FaceCommand faceCommand, IEventContext context, IFaceAnalyzer analyzer)
	{
		try
		{
			if (context.IsDisabled)
			{
				return new PersonsCommandResult(true, true);
			}

			if (analyzer==null)
			{
				return new PersonsCommandResult(true, false);
			}
			
			UpdatePersonCommand command = (UpdatePersonCommand)faceCommand;

			List<IFaceIndex> faceIndexes = new List<IFaceIndex>();

			FaceRecord person = command.Person;

			// Indexes are collected first, so a single failing or null index returns before the
			// database or storage is touched.
			foreach (FacePattern facePattern in command.FacePatterns.Array)
			{
				try
				{
					IFaceIndex faceIndex;
					if (facePattern.BinaryIndex.Bytes == null)
					{
						faceIndex = analyzer.CreateIndex(facePattern);
						facePattern.BinaryIndex = context.IndexSerializer.Compress(faceIndex);
					}
					else
					{
						faceIndex = context.IndexSerializer.Decompress(facePattern.BinaryIndex);
					}

					if (faceIndex == null)
					{
						LogManager.LogInfo("Не удалось создать индекс лица");
						return new PersonsCommandResult(true, false);
					}
					faceIndexes.Add(faceIndex);
				}
				catch (Exception ex)
				{
					LogManager.LogException(ex, "Не удалось создать индекс для модуля распознавания лиц");
					return new PersonsCommandResult(true, false);
				}
			}
			await context.FaceDatabaseProvider.UpdatePatternsAsync(person, command.FacePatterns);
			
			// Removing before adding keeps the person's earlier indexes from staying beside the
			// new ones.
			context.IndexStorage.RemovePerson(person.Id);
			foreach (IFaceIndex faceIndex in faceIndexes)
			{
				context.IndexStorage.AddIndex(faceIndex, person.Id);
			}
			
			return new PersonsCommandResult(false, false);
		}
		catch (Exception ex)
		{
			LogManager.LogException(ex, faceCommand.ToString());
			return new PersonsCommandResult(true, false);
		}
	}
}
