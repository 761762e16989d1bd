using System.Windows;

namespace AntivirusProject
{
    /// <summary>
    /// Shown while an automatic update runs.
    /// </summary>
    public partial class Splash : Window
    {
        public Splash()
        {
            InitializeComponent();
        }
    }
}
