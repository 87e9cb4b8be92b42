/*
 * Passes property change notifications straight through to the base UrlWebViewSource without
 * adding any behaviour.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;

namespace VelbeVan
{
    public class BelrilixUrlWebSource : UrlWebViewSource
    {

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
        }
    }
}
