/*
 * A WebView that, after each navigation and property change, polls the page every 100 milliseconds
 * for elements with class 'zerou' and hides them by script. Both triggers reset the shared
 * valorRetorno flag to true and start a timer, through a blocking path on iOS and a main-thread
 * path elsewhere. The timer repeats while its callback returns true and stops once matching
 * elements were found and hidden.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace VelbeVan
{
    public class BelrilixWebView : WebView
    {

        /// <summary>
        /// Shared by the timer callbacks: true keeps the polling timer running, false stops it
        /// after elements were hidden.
        /// </summary>
        private bool valorRetorno = true;

        /// <summary>
        /// Yields true when any element with class 'zerou' exists; the result arrives as a string
        /// for bool.TryParse.
        /// </summary>
        public string TemElemento = "(function(){ list = document.getElementsByClassName('zerou'); if(list.length > 0) return true; else return false; })();";
        /// <summary>
        /// Sets an inline display:none style on each element with class 'zerou'; it runs only after
        /// TemElemento reports a match.
        /// </summary>
        public string jsOcultarMobile = "var list, index;list = document.getElementsByClassName('zerou');for (index = 0; index < list.length; ++index) {    list[index].setAttribute('style','display: none;');}";

        public BelrilixWebView()
        {
            this.Navigating += Handle_Navigating;
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
        }

        public void RodarSync()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                return OcutarComponentes();
            });
		}

        public void RodarAndroidSync()
        {
            Device.StartTimer(TimeSpan.FromMilliseconds(100), () => {
                return OcutarComponentesAndroid().Result;
            });

        }

        private void Handle_Navigating(object sender, WebNavigatingEventArgs e)
        {
            valorRetorno = true;
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                this.RodarSync();
            }
            else
            {
                this.RodarAndroidSync();
            }
        }

        private bool OcutarComponentes()
        {
            // Runs the async check on a worker task and blocks on Wait until both scripts finish,
            // so the returned flag reflects this tick's result.
            Task.Factory.StartNew(async () => {
                if (bool.TryParse(await EvaluateJavaScriptAsync(TemElemento), out bool existe) && existe)
                {
                    await EvaluateJavaScriptAsync(jsOcultarMobile);
                    valorRetorno = false;
                }
                else
                {
                    valorRetorno = true;
                }
            }).Unwrap().Wait();
            Console.WriteLine("Retorno: " + valorRetorno);
            return valorRetorno;
        }

        private async Task<bool> OcutarComponentesAndroid()
        {
            // The check is queued on the main thread and not awaited, so the value returned below
            // is the flag as it stood before this check; the queued work updates it for a later
            // tick.
            Device.BeginInvokeOnMainThread(async () => {
                if (bool.TryParse(await EvaluateJavaScriptAsync(TemElemento), out bool existe) && existe)
                {
                    await EvaluateJavaScriptAsync(jsOcultarMobile);
                    valorRetorno = false;
                }
                else
                {
                    valorRetorno = true;
                }
            });

            return valorRetorno;
        }

        protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanging(propertyName);
            // Each property change starts another timer alongside any already running.
            valorRetorno = true;
            if (Device.RuntimePlatform.Equals(Device.iOS))
            {
                this.RodarSync();
            }
            else
            {
                this.RodarAndroidSync();
            }
        }
    }
}
