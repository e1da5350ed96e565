using System.Linq;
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
