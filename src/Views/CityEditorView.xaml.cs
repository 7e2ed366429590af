/*
 * Shows one city's fields in text boxes and writes edits back. Saving copies the four editable
 * boxes onto the City object and asks the engine to store it; on success, every box is refilled
 * from the object.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using FM26Studio.Models;
using FM26Studio.Services;

namespace FM26Studio.Views
{
    public partial class CityEditorView : UserControl
    {
        private readonly GameEngineService _engine;
        private readonly City _city;

        public CityEditorView(GameEngineService engine, City city)
        {
            InitializeComponent();
            _engine = engine;
            _city = city;
            ShowCity();
        }

        private void ShowCity()
        {
            // The name fills both the title and the editable box. The address, ids, coordinates
            // and inhabitants description are display-only and are never read back on save.
            TxtCityName.Text = _city.Name;
            TxtAddressHex.Text = _city.HexAddress;
            TxtName.Text = _city.Name;
            TxtUniqueId.Text = _city.UniqueId.ToString();
            TxtRowId.Text = _city.RowId.ToString();
            TxtRandomId.Text = _city.RandomId.ToString();
            TxtCoordinates.Text = _city.CoordinateString;
            // Shown and parsed with the current culture, so a decimal comma round-trips where the
            // system uses one.
            TxtAltitude.Text = _city.Altitude.ToString(CultureInfo.CurrentCulture);
            TxtInhabitantsRange.Text = _city.InhabitantsRange.ToString();
            TxtInhabitantsDescription.Text = _city.InhabitantsDescription;
            TxtAttraction.Text = _city.Attraction.ToString();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Text that fails to parse keeps the old value.
            _city.Name = TxtName.Text.Trim();
            if (float.TryParse(TxtAltitude.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out float alt)) _city.Altitude = alt;
            // Text outside -128..127, such as 200, doesn't parse as sbyte.
            if (sbyte.TryParse(TxtInhabitantsRange.Text, out sbyte inh)) _city.InhabitantsRange = inh;
            if (sbyte.TryParse(TxtAttraction.Text, out sbyte attr)) _city.Attraction = attr;

            if (_engine.SaveCity(_city))
            {
                // Refilling shows the values as the object now holds them, such as the trimmed
                // name.
                ShowCity();
                MessageBox.Show("City saved to game memory.", "FM26 Studio", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Game engine is not attached or the city address is invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
