/*
 * Static registry that maps a request type plus a command string to one shared command instance.
 * The static constructor fills it once, and Get looks entries up. Keys take the form "Set|D11", so
 * a Get and a Set command with the same code and size can coexist. Registration logs an error and
 * skips any command whose request type is None or whose key is already taken. Get logs a warning
 * and returns null for an unknown key.
 */
using System.Collections.Generic;
using log4net;
using System.Reflection;
using ALTALIX.Diver.Interfaces;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
	/// <summary>
	/// Factory class for DataLoggerCommands
	/// </summary>
	public static class DataLoggerCommandFactory
	{
		#region - Fields -
		private readonly static ILog log;
		/// <summary>
		/// Filled only in the static constructor, so only the commands registered there can be
		/// returned by Get.
		/// </summary>
		private readonly static Dictionary<string, IDataLoggerCommand> registeredCommand;
		#endregion

		#region - Constructors -
		static DataLoggerCommandFactory()
		{
			log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
			registeredCommand = new Dictionary<string, IDataLoggerCommand>();

			RegisterDataLoggerCommand(new SetDateTimeCommand());
			RegisterDataLoggerCommand(new SetLocationCodeCommand());
			RegisterDataLoggerCommand(new SetSampleRateCommand());
			RegisterDataLoggerCommand(new StartCommand());
			RegisterDataLoggerCommand(new StopCommand());

            RegisterDataLoggerCommand(new FutureStartCommand());
		}
		#endregion

		#region - Methods -
		/// <summary>
		/// Get a DataLoggerCommand, pass the Command 
		/// </summary>
		public static IDataLoggerCommand Get(string diverCommand, RequestType type)
		{
			var fullCommand = GenerateKey(diverCommand, type);

			// Callers must handle the null return for any combination that was not registered.
			if (!registeredCommand.ContainsKey(fullCommand))
			{
				log.Warn(
					string.Format("Key \"{0}\" was requested but is not registered",
						fullCommand));
				return null;
			}

			return registeredCommand[fullCommand];
		}

		private static void RegisterDataLoggerCommand(IDataLoggerCommand command)
		{
			if (command.RequestType == RequestType.None)
			{
				log.Error(
					string.Format("Skip command \"{0}\" cause it has the request type unkown",
						command.GetType().Name));
				return;
			}

			var key = GenerateKey(command.DiverCommand, command.RequestType);

			// The first command registered under a key keeps it and later duplicates are dropped,
			// so the order of registration decides which one wins.
			if (registeredCommand.ContainsKey(key))
			{
				log.Error(
					string.Format("Skip command \"{0}\" cause the key is already defined as \"{1}\"",
						command.GetType().Name,
						registeredCommand[key].GetType().Name));
				return;
			}
			registeredCommand.Add(key, command);
		}

		private static string GenerateKey(string diverCommand, RequestType type)
		{
			// For example, RequestType.System with "B11" gives "System|B11".
			return type.ToString() + "|" + diverCommand;
		}
		#endregion
	}
}
