#pragma warning disable 1591

namespace App.Browser {
    public sealed class App2 : System.Windows.Application {
        private bool contentLoaded;
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            bool loaded = contentLoaded;
            if (loaded) {
            }
            else {
                contentLoaded = true;
                
                #line 9 ""
                this.StartupUri = new System.Uri(StringTable.Lookup(2050087719), System.UriKind.Relative);
                
                #line default
                #line hidden
                
                #line 9 ""
                System.Uri resourceLocater = new System.Uri(StringTable.Lookup(2050087729), System.UriKind.Relative);
                
                #line default
                #line hidden
                System.Windows.Application.LoadComponent(this, resourceLocater);
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            App2 app = new App2();
            app.InitializeComponent();
            app.Run();
        }

        public static class ResourceSources {
            private static readonly System.Collections.Generic.Dictionary<System.Windows.ResourceDictionary, string> sources = new System.Collections.Generic.Dictionary<System.Windows.ResourceDictionary, string>();

            public static void SetSource(System.Windows.ResourceDictionary dictionary, string source) {
                sources[dictionary] = source;
            }

            public static string GetSource(System.Windows.ResourceDictionary dictionary) {
                return sources.ContainsKey(dictionary) ? sources[dictionary] : null;
            }
        }
    }
}
#pragma warning restore 1591
