/*
 * Command base that runs the subclass's authenticatedExecute only for a signed-in user. execute
 * asks the authentication manager first. When the user is not signed in, it either shows the
 * register page through the UI factory with callbacks that route back into this command, or sets
 * the error flag and kills the command at once. A successful registration then runs
 * authenticatedExecute, while a cancellation sets the error flag and kills the command.
 */
using com.amazon.foundation;

namespace com.amazon.kcp.application.Internal.commands
{
	public abstract class CAuthenticatedCommand:CCommand
	{
		/// <summary>
		/// Private, so every subclass has to supply the login UI factory and the authentication
		/// manager.
		/// </summary>
		private CAuthenticatedCommand():base()
		{
		}
		
		/// <summary>
		/// This overload always shows the register page when not signed in.
		/// </summary>
		public CAuthenticatedCommand(ILoginUIFactory registerUIFactory, AuthenticationManager authenticationManager):this(registerUIFactory, authenticationManager, true)
		{
		}
		
		public CAuthenticatedCommand(ILoginUIFactory registerUIFactory, AuthenticationManager authenticationManager, bool showRegisterPageOnNotAuthenticated):base()
		{
			// Both callbacks are built once and reused each time the register page is shown; each
			// one forwards its execute to a private handler of this command.
			registerSuccessfulCallback = new CAuthenticatedCommand.RegisterSuccessfulCallback(this);
			registerCanceledCallback = new CAuthenticatedCommand.RegisterCanceledCallback(this);
			this.showRegisterPageOnNotAuthenticated = showRegisterPageOnNotAuthenticated;
			this.authenticationManager = authenticationManager;
			this.registerUIFactory = registerUIFactory;
		}
		
		private void  onRegisterCanceled()
		{
			// The error flag is set before kill, so it is already in place when kill runs.
			setError(true);
			kill();
		}
		
		private void  onRegisterSuccessful()
		{
			authenticatedExecute();
		}
		
		protected abstract void  authenticatedExecute();
		
		public override void  execute()
		{
			if (authenticationManager.isAuthenticated())
			{
				authenticatedExecute();
			}
			else
			{
				if (showRegisterPageOnNotAuthenticated)
				{
					registerUIFactory.showRegisterPage(registerSuccessfulCallback, registerCanceledCallback);
				}
				else
				{
					setError(true);
					kill();
				}
			}
		}
		
        private class RegisterSuccessfulCallback : ICallback
        {
            private CAuthenticatedCommand command;

            public RegisterSuccessfulCallback(CAuthenticatedCommand command)
            {
                this.command = command;
            }

            public void execute()
            {
                command.onRegisterSuccessful();
            }
        }

        private class RegisterCanceledCallback : ICallback
        {
            private CAuthenticatedCommand command;

            public RegisterCanceledCallback(CAuthenticatedCommand command)
            {
                this.command = command;
            }

            public void execute()
            {
                command.onRegisterCanceled();
            }
        }

        public ICallback registerSuccessfulCallback;
		public ICallback registerCanceledCallback;
	    
		
		protected AuthenticationManager authenticationManager;
		private ILoginUIFactory registerUIFactory;
        private bool showRegisterPageOnNotAuthenticated;

    }
}
