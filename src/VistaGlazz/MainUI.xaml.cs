using System.Windows;

namespace VistaGlazz {
    /// <summary>
    /// Interaction logic for MainUI.xaml
    /// </summary>
    public partial class MainUI : Window {
        public MainUI() {
            InitializeComponent();
        }
    }
}
