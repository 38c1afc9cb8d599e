/*
 * Loads an HTML page embedded as a resource, whose name is built from the product name, into a web
 * view, and offers buttons that close this modal page or open the product's website.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace MelroLix
{
    public partial class WhatsNew : ContentPage
    {
        public WhatsNew()
        {
            InitializeComponent();
            // With a product name of "Demo", the resource looked up is
            // "Demo.Resources.WhatsNewBlob.html".
            Stream stream = Method.ExecuteMethod<Stream>(() => App.ProductBaseContexInstance.GetAssembly().GetManifestResourceStream(App.ProductBaseContexInstance.GetProductName() + ".Resources.WhatsNewBlob.html"),
                ".Pages.WhatsNew constructor", false);

            using (StreamReader reader = new StreamReader(stream))
            {
                WhatsNewBlob.Source = new HtmlWebViewSource { Html = reader.ReadToEnd() };
            }
        }

        private void OnDone(object sender, EventArgs e)
        {
            Navigation.PopModalAsync(true);
        }

        void OnWebsite(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri ("http://www." + App.ProductBaseContexInstance.GetProductName() + ".com"));
        }
    }
}
