using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using AcsCompatibilityTestTool.Wizard;
using Telvonex.UI.Mvvm;
using Telvonex.UI.Mvvm.Validation;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// The setup page registers a rule on its output path (whose rule class is a WPF type, so a
    /// plain rule stands in here); the rule's error must show on that property only, and only
    /// while the value breaks it.
    /// </summary>
    public class ValidationTests
    {
        [Fact]
        public void RegisteredRuleShowsItsErrorOnItsPropertyWhileTheValueBreaksIt()
        {
            var viewModel = new SetupViewModel();
            string changed = null;
            viewModel.ErrorsChanged += (sender, e) => changed = e.PropertyName;

            viewModel.OutputPath = "/tmp/Result.zip";
            Assert.False(viewModel.HasErrors);
            Assert.Equal("OutputPath", changed);

            viewModel.OutputPath = string.Empty;
            Assert.True(viewModel.HasErrors);
            Assert.Equal(new[] { "Enter a path" }, viewModel.GetErrors("OutputPath").Cast<string>());
            Assert.Empty(viewModel.GetErrors("Address").Cast<string>());
        }

        [Fact]
        public void SetupPageGivenNoResultPathOffersTheDefaultFileInTheSharedDocuments()
        {
            // The page's constructor builds its WPF rule, so the page is made without it.
            var page = (TestSetupViewModel)FormatterServices.GetUninitializedObject(typeof(TestSetupViewModel));
            typeof(ViewModelBase).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(page, null);

            page.ApplyWizardDataToPageAsync(new CttWizardState("127.0.0.1", "admin", "secret", string.Empty)).Wait();

            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "CompatibilityResult.zip"), page.OutputPath);
        }

        private sealed class SetupViewModel : ViewModelBase
        {
            public SetupViewModel()
            {
                this.RegisterValidators(() => OutputPath, new NotEmptyRule());
            }

            public string OutputPath
            {
                get { return Get<string>(); }
                set { Set(value); }
            }
        }

        private sealed class NotEmptyRule : IValidationRule
        {
            public string ErrorMessage => "Enter a path";

            public bool Validate(object value)
            {
                return !string.IsNullOrEmpty(value as string);
            }
        }
    }
}
