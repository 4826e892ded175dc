/*
 * Defines plugin base types: a test command whose subclass builds and stores an IDbCommand when
 * BuildCommand() is called, and an abstract connection string builder with server, database, login
 * and password properties. Call BuildCommand() before reading Parameters, which dereferences the
 * stored command.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

namespace nyaqt.Plugins
{
	public abstract class TestCommand:MarshalByRefObject
	{
		private IDbCommand _command;

		protected abstract void BuildCommand(out IDbCommand command);
		
		public void BuildCommand()
		{
			BuildCommand(out _command);
		}

		public IDbCommand Command
		{
			get { return _command; }
		}

		public virtual string ProviderInvariantName
		{
			get
			{
				if (_command != null)
				{
					Type type=_command.GetType();
					// Uses the concrete command type's namespace, e.g. System.Data.SqlClient for a
					// command from that namespace.
					return type.Namespace;
				}
				return String.Empty;
			}
		}

		public virtual bool SupportsDbProviderFactory
		{
			get { return true; }
		}

		public IDbDataParameter[] Parameters
		{
			get
			{
				IDbDataParameter[] parameters=new IDbDataParameter[_command.Parameters.Count];
				for (int ix=0;ix<_command.Parameters.Count;ix++)
				{
					// Parameters that are not IDbDataParameter leave a null slot.
					parameters[ix]=_command.Parameters[ix] as IDbDataParameter;
				}
				return parameters;
			}
		}
	}

	public abstract class NyaqtConnectionStringBuilder:DbConnectionStringBuilder
	{
		public abstract String Server { get;set; }
		public abstract String Database { get;set; }
		public abstract String Login { get;set; }
		public abstract String Password { get;set; }

		public abstract NyaqtConnectionStringBuilder Copy();
	}
}
