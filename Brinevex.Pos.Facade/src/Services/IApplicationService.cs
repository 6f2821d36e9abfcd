/*
 * Contract for the application's own stored data: its id, named properties, account e-mail and
 * onboarding state, plus upkeep of the database file such as backup, reset and optimizing.
 */
using Brinevex.Pos.Core;
using Brinevex.Pos.Core.Models;
using System;

namespace Brinevex.Pos.Facade.Services
{
    /// <summary>
    /// The application's own data: its id, its properties, onboarding, and the database file.
    /// </summary>
    public interface IApplicationService
    {
        string BackupFileExtension { get; }

        Guid GetApplicationId();

        bool AddProperty(ApplicationProperty property);

        /// <summary>
        /// A null result means no property of that name is stored; the customers view relies on
        /// this to tell whether its tour has run.
        /// </summary>
        ApplicationProperty GetProperty(string name);

        ApplicationProperty GetProperty(string name, string defaultValue);

        string GetAccountEmail();

        OnboardingStatus GetOnboardingStatus();

        BackupDatabaseResult BackupDatabase(string path);

        void ResetDatabase(bool products, bool customers);

        string GetConnectionString();

        void OptimizeDatabase();
    }
}
