using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Gardalor.Config;

namespace Gardalor.ClientServer.RemoteClientControl.Processors
{
	/// <summary>
	/// A server command of the raw "command" request (the processors over ClientCommandProcessorBase): the request's
	/// arguments are set on the command's public fields of the same name (any case; texts, numbers, ids, times in the
	/// server's ru-RU form, flags), its field of type User gets the request's user; it runs on this server when it is
	/// enabled and CanExecute accepts the arguments.
	/// </summary>
	public abstract class CommandProcessorBase : CommandProcessor
	{
		private static readonly CultureInfo ArgumentsCulture = CultureInfo.GetCultureInfo("ru-RU");

		public virtual bool IsEnabled
		{
			get { return true; }
		}

		public virtual bool ExecuteOnTargetServer
		{
			get { return true; }
		}

		public virtual bool CanExecute()
		{
			return true;
		}

		public bool ValidateArguments()
		{
			return IsEnabled && CanExecute();
		}

		public abstract object Execute(CommandContext commandContext);

		public void InitCommandProcessor(User user, IEnumerable<CommandArgument> arguments)
		{
			FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.Public);
			foreach (var argument in arguments)
			{
				var field = fields.FirstOrDefault(f => string.Equals(f.Name, argument.Name, StringComparison.OrdinalIgnoreCase));
				object value;
				if (field != null && TryParse(field.FieldType, argument.Value, out value))
					field.SetValue(this, value);
			}
			var userField = fields.FirstOrDefault(f => f.FieldType == typeof(User));
			if (userField != null)
				userField.SetValue(this, user);
		}

		private static bool TryParse(Type type, string text, out object value)
		{
			value = null;
			var target = Nullable.GetUnderlyingType(type) ?? type;
			if (target == typeof(string))
				value = text;
			else if (target == typeof(int) && int.TryParse(text, NumberStyles.Integer, ArgumentsCulture, out var i))
				value = i;
			else if (target == typeof(double) && double.TryParse(text, NumberStyles.Float, ArgumentsCulture, out var d))
				value = d;
			else if (target == typeof(Guid) && Guid.TryParse(text, out var g))
				value = g;
			else if (target == typeof(DateTime) && DateTime.TryParse(text, ArgumentsCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var t))
				value = t;
			else if (target == typeof(bool) && bool.TryParse(text, out var b))
				value = b;
			return value != null;
		}
	}
}
