namespace WDSFResultTransmitter
{
    /// <summary>
    /// Shows the loaded event read-only: its competitions and, for the selected one, its
    /// competitors.
    /// </summary>
    public partial class ShowEventData
    {
        public ShowEventData()
        {
            InitializeComponent();
            competitions.ItemsSource = MainWindow.Model.Competitions;
        }
    }
}
