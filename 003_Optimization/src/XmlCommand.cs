using System.Text;
using System.Collections.Generic;

namespace Optimization
{

	/// <summary>
	/// This class holds a command.
	/// </summary>
	internal class XmlCommand
	{
		/// <summary>
		/// Type of command. </summary>
		private string commandType;
		/// <summary>
		/// Key-Value pair for parameters. </summary>
		private IList<XmlCommand.XmlParameter> parameters;

		/// <summary>
		/// Constructor. </summary>
		/// <param name="commandType"> Type of the command </param>
		internal XmlCommand(string commandType)
		{
			// parameters stays null until the first AddParameter, so GetParameters returns null
			// for a command without parameters.
			this.commandType = commandType;
		}

		/// <summary>
		/// Get the commmand type held by this command. </summary>
		/// <returns> Type of command </returns>
		internal virtual string GetCommandType()
		{
			return commandType;
		}

		/// <summary>
		/// Sets the current command type </summary>
		/// <param name="command"> Type of command </param>
		internal virtual void SetCommandType(string command)
		{
			commandType = command;
		}

		/// <summary>
		/// Returns the parameters held by this command instance </summary>
		/// <returns> A set of parameters </returns>
		internal virtual IList<XmlParameter> GetParameters()
		{
			return parameters;
		}

		/// <summary>
		/// Add a keyword-value pair into this command as a parameter </summary>
		/// <param name="keyWord"> Keyword </param>
		/// <param name="value"> Associted value with the parameter </param>
		internal virtual void AddParameter(string keyWord, string value)
		{
			XmlCommand.XmlParameter pair = new XmlCommand.XmlParameter(this, keyWord, value);
			// The list is created on first use.
			if (parameters == null)
			{
				parameters = new List<XmlCommand.XmlParameter>();
			}
			parameters.Add(pair);
		}

		/// <summary>
		/// Returns the string version of the command </summary>
		/// <returns> The string version of the command. </returns>
		internal virtual string ToXml()
		{
			// 256 is only an initial capacity. The builder grows as needed.
			StringBuilder sBuf = new StringBuilder(256);

			sBuf.Append(XmlHelper.OpenTag("Command"));

			// The type goes into the output unchanged. No escaping is applied here.
			sBuf.Append(XmlHelper.ElementWithValue("Type", commandType));

			// The Parameters element is left out entirely when none were added.
			if (parameters != null)
			{
				sBuf.Append(XmlHelper.OpenTag("Parameters"));
				foreach (XmlCommand.XmlParameter pair in parameters)
				{
					sBuf.Append(pair.ToXml());
				}
				sBuf.Append(XmlHelper.CloseTag("Parameters"));
			}
			sBuf.Append(XmlHelper.CloseTag("Command"));
			return sBuf.ToString();
		}

		/// <summary>
		/// This class holds a command parameter </summary>
		internal class XmlParameter
		{
			private readonly XmlCommand owner;
			/// <summary>
			/// A keyword </summary>
			internal string Key;
			/// <summary>
			/// Value associated with the keyword </summary>
			internal string Value;

			/// <summary>
			/// Constructor </summary>
			/// <param name="keyWord"> Keyword </param>
			/// <param name="value"> Associated value with the keyword </param>
			internal XmlParameter(XmlCommand outerInstance, string keyWord, string value)
			{
				owner = outerInstance;
				Key = keyWord;
				Value = value;
			}

			/// <summary>
			/// Returns the string version of the KEW-Value set
			/// </summary>
			/// <returns> String version of the parameter set </returns>
			internal virtual string ToXml()
			{
				StringBuilder sBuf = new StringBuilder(256);

				// Key becomes the element name itself, so it has to be a valid XML name. The value
				// is written unchanged.
				sBuf.Append(XmlHelper.ElementWithValue(Key, Value));

				return sBuf.ToString();
			}
		}
	}

}
