/*
 * Implements ICommand around delegates, adding an optional validation step and a permission check
 * before the action runs. Execute returns at once on re-entry, lets Validation subscribers cancel,
 * and then asks UserFacade whether the current user holds the SecurityKey. If the user doesn't and
 * the AuthorizationPayload allows authorization, AuthorizeAndExecute asks ISecurityService to
 * authorize and runs the action only on success. SecurityKey is stored inside the
 * AuthorizationPayload, and assigning a payload that has no Title fills the Title from the
 * translation service. Changes to CanExecute are signalled through WPF's CommandManager rather
 * than by this object.
 */
using Brinevex.Common.Text;
using Brinevex.Modularity.Infrastructure;
using Brinevex.Pos.Core;
using Brinevex.Pos.Facade;
using System;
using System.Windows.Input;

namespace Brinevex.Pos.Common
{
    public class RelayCommand : ICommand
    {
        /// <summary>
        /// Also holds the SecurityKey; there is no separate field for it.
        /// </summary>
        private AuthorizationPayload _authorizationPayload;
        /// <summary>
        /// Null means the command can always execute.
        /// </summary>
        private readonly Predicate<object> canExecute;
        private readonly Action<object> execute;
        /// <summary>
        /// True while Execute is inside its try block; a second Execute during that span returns
        /// without doing anything.
        /// </summary>
        private bool isExecuting;
        
        public RelayCommand(Action<object> execute)
            : this(execute, null)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string securityKey)
            :this(execute, canExecute)
        {
            // Goes through the SecurityKey setter, which creates an AuthorizationPayload for the
            // key.
            this.SecurityKey = securityKey;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, EventHandler<ValidationRelayCommandEventArgs> validationCallback)
            : this(execute, canExecute)
        {
            if(validationCallback == null)
            {
                throw new ArgumentNullException("validationCallback");
            }

            this.Validation += validationCallback;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, string securityKey, EventHandler<ValidationRelayCommandEventArgs> validationCallback)
            : this(execute, canExecute, securityKey)
        {
            if (validationCallback == null)
            {
                throw new ArgumentNullException("validationCallback");
            }

            this.Validation += validationCallback;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, AuthorizationPayload authorizationPayload)
            : this(execute, canExecute)
        {
            this.AuthorizationPayload = authorizationPayload;
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute, AuthorizationPayload authorizationPayload, EventHandler<ValidationRelayCommandEventArgs> validationCallback)
            : this(execute, canExecute, authorizationPayload)
        {
            if (validationCallback == null)
            {
                throw new ArgumentNullException("validationCallback");
            }

            this.Validation += validationCallback;
        }

        public event EventHandler<ValidationRelayCommandEventArgs> Validation;

        public AuthorizationPayload AuthorizationPayload
        {
            get
            {
                return _authorizationPayload;
            }
            set
            {
                _authorizationPayload = value;

                // Only a payload without a Title is touched; for a key such as Refund the lookup
                // key is Refund.Authorization.Title, and the Title stays null when no such
                // translation exists.
                if(value != null && value.Title == null)
                {
                    string key = string.Format("{0}.Authorization.Title", value.SecurityKey);

                    if(TranslationService.HasValue(key))
                    {
                        value.Title = TranslationService.GetTranslation(key);
                    }
                }
            }
        }

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            // Handlers go to the global RequerySuggested event, so this command is re-queried
            // whenever WPF suggests a requery, not only when its own state changes.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // Invalidates every command application-wide, not just this one.
            CommandManager.InvalidateRequerySuggested();
        }

        public void Execute(object parameter)
        {
            if (isExecuting)
            {
                return; 
            }

            if(this.Validation != null)
            {
                // All handlers share one args object; whatever Cancel holds after the last handler
                // has run decides whether the command goes on.
                var validationArgs = new ValidationRelayCommandEventArgs(this.SecurityKey);

                Validation(this, validationArgs);

                if(validationArgs.Cancel)
                {
                    return;
                }
            }

            try
            {
                this.isExecuting = true;

                // A null or empty SecurityKey skips the check entirely; otherwise the user must be
                // authorized for that key.
                if (!string.IsNullOrEmpty(SecurityKey) && !Singleton<UserFacade>.Instance.IsAuthorized(SecurityKey))
                {
                    // When authorization is not allowed, the command returns without running the
                    // action and without any notice.
                    if(this.AuthorizationPayload.IsAuthorizationAllowed)
                    {
                        AuthorizeAndExecute(parameter);
                    }

                    return;
                }

                execute(parameter);
            }
            finally
            {
                this.isExecuting = false;
            }
        }

        /// <summary>
        /// Subscribes a one-shot handler to AuthorizationCompleted before calling Authorize, so a
        /// completion raised during Authorize is still caught; the handler removes itself first and
        /// runs the action only when IsAuthorized is true.
        /// </summary>
        private void AuthorizeAndExecute(object parameter)
        {
       
            ISecurityService service = BrinevexContainer.GetInstance<ISecurityService>();

            // Declared as null first so the lambda can refer to its own delegate when it
            // unsubscribes.
            EventHandler<AuthorizationEventArgs> authHandler = null;
            authHandler += (object sender, AuthorizationEventArgs e)=>
            {
                service.AuthorizationCompleted -= authHandler;

                if(e.IsAuthorized)
                {
                    execute(parameter);
                }
            };

            service.AuthorizationCompleted += authHandler;
            service.Authorize(this.AuthorizationPayload);

        }

        public string SecurityKey
        {
            get
            {
                return this.AuthorizationPayload == null ? null : this.AuthorizationPayload.SecurityKey;
            }
            set
            {
                // Without a payload, one is created through the AuthorizationPayload setter, which
                // also attempts the Title lookup; with a payload, only its key changes and the
                // Title is not looked up again.
                if (this.AuthorizationPayload == null)
                {
                    this.AuthorizationPayload = new AuthorizationPayload(value);
                }
                else
                {
                    this.AuthorizationPayload.SecurityKey = value;
                }
            }
        }

        #endregion
    }
}
