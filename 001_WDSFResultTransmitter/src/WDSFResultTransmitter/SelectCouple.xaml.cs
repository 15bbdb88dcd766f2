using System.Collections.Generic;
using System.Windows;
using Wdsf.Api.Client.Models;

namespace WDSFResultTransmitter
{
    /// <summary>
    /// Lets the user pick the person meant by a searched name among the persons that the WDSF
    /// service found. OK takes the selected person; Cancel leaves SelectedPerson null.
    /// </summary>
    public partial class SelectCouple
    {
        public Person SelectedPerson { get; private set; }

        public SelectCouple(IList<Person> persons, string name)
        {
            InitializeComponent();
            searchedName.Content = name;
            personList.ItemsSource = persons;
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            SelectedPerson = personList.SelectedItem as Person;
            DialogResult = true;
        }
    }
}
