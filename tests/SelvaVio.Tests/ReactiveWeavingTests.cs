using System.Collections.Generic;
using Wpf_SelvaVio.UC.Log.ViewModel;
using Xunit;

namespace SelvaVio.Tests
{
    public class ReactiveWeavingTests
    {
        [Fact]
        public void ReactivePropertyRaisesPropertyChangedOnlyWhenTheValueChanges()
        {
            var domain = new LogDomainEnableViewModel("Discovery");
            var changed = new List<string>();
            domain.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            domain.IsEnabled = true;
            Assert.Empty(changed);
            domain.IsEnabled = false;
            Assert.Equal(new[] { "IsEnabled" }, changed);
            Assert.False(domain.IsEnabled);
        }
    }
}
