/*
 * Creates the wizard control view model from a state, a page list and the shared ICttService
 * injected into this provider.
 */
using System.Collections.Generic;
using Telvonex.Core.Contracts;

namespace AcsCompatibilityTestTool.Wizard
{
    public class CttWizardControlViewModelProvider<TState> : ICttWizardControlViewModelProvider<TState> where TState : class
    {
        private readonly ICttService cttService;

        public CttWizardControlViewModelProvider(ICttService cttService)
        {
            this.cttService = cttService;
        }

        public ICttWizardControlViewModel Provide(TState wizardState, IEnumerable<ICttWizardPage> wizardPages)
        {
            // The state is cast with "as", so any TState other than CttWizardState reaches the
            // view model as null.
            return new CttWizardControlViewModel(cttService, wizardState as CttWizardState, wizardPages);
        }
    }
}
