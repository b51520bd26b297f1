/*
 * Shows three pairs of a checkbox and an address box, for the place finder, the address locator
 * and the routing service, and exposes each value through a read-write property. The constructor
 * leaves every box blank and unchecked, so the caller sets the properties before showing the
 * dialog and reads them after it closes. The pairs are not linked: an address can be typed while
 * its box is clear, and OK is accepted even when a checked service has an empty address.
 */
using System.Windows.Forms;

namespace ApplicationConfigurationManager
{
    /// <summary>Whether custom place finder, address locator and routing services are used, and their addresses.</summary>
    public class CustomServicesForm : DialogForm
    {
        private readonly CheckBox _placeFinder;
        private readonly TextBox _placeFinderUrl;
        private readonly CheckBox _addressLocator;
        private readonly TextBox _addressLocatorUrl;
        private readonly CheckBox _routeService;
        private readonly TextBox _routeServiceUrl;

        public CustomServicesForm()
            : base("Custom Services", 230)
        {
            // Each checkbox sits under an empty label so it lines up with the address boxes in the
            // right-hand column.
            _placeFinder = AddRow("", new CheckBox { Text = "Use a custom place finder" });
            _placeFinderUrl = AddRow("Address:", new TextBox());
            _addressLocator = AddRow("", new CheckBox { Text = "Use a custom address locator" });
            _addressLocatorUrl = AddRow("Address:", new TextBox());
            _routeService = AddRow("", new CheckBox { Text = "Use a custom routing service" });
            _routeServiceUrl = AddRow("Address:", new TextBox());
        }

        public bool UseCustomPlaceFinder { get { return _placeFinder.Checked; } set { _placeFinder.Checked = value; } }
        public bool UseCustomAddressLocator { get { return _addressLocator.Checked; } set { _addressLocator.Checked = value; } }
        public bool UseCustomRouteService { get { return _routeService.Checked; } set { _routeService.Checked = value; } }
        public string PlaceFinderUrl { get { return _placeFinderUrl.Text; } set { _placeFinderUrl.Text = value; } }
        public string AddressLocatorUrl { get { return _addressLocatorUrl.Text; } set { _addressLocatorUrl.Text = value; } }
        public string RouteServiceUrl { get { return _routeServiceUrl.Text; } set { _routeServiceUrl.Text = value; } }
    }
}
