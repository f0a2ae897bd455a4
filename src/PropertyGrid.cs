/*
 * Hosts a stack of EntityProperty rows and moves their values in and out as XML shaped like
 * <Properties><P><I>id</I><V>value</V></P></Properties>, or from a DataTable with ID and VALUE
 * columns. BuildControls must run first, because it fills Properties, which every other method
 * walks. Incoming values are routed by numeric ID to SetProperty, which writes straight into the
 * row's control. GetProperties calls ReadValue on each row and writes only non-empty values. Parse
 * and data errors are caught, recorded in a static error string and reported in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Dorleno
{
    //************************************************************************
    public partial class PropertyGrid : UserControl
    {
        /// <summary>
        /// Holds only the properties that got a row; ListBox properties without items are left out,
        /// so their IDs are ignored on input and never written on output.
        /// </summary>
        public List<EntityProperty> Properties;
        /// <summary>
        /// Message and stack trace of the latest XML load failure, shared by all instances.
        /// </summary>
        public static string LastXMLError = "";
        public Window ParentWindow;
        /// <summary>
        /// Write-only: assigning applies the XML to the existing rows without clearing the others
        /// first; ResetProperties clears them before applying.
        /// </summary>
        public string InputXML
        {
            set
            {
                SetPropertiesFromXML(value);
            }
        }
        
        /// <summary>
        /// Each read calls ReadValue on every row, so the result reflects the controls' current
        /// state.
        /// </summary>
        public string OutputXML
        {
            get { return GetProperties(); }
        }

        public PropertyGrid()
        {
            InitializeComponent();
        }

        //-------------------------------------------------------------------------------
        public void BuildControls(Window window, List<EntityProperty> properties)
        {
            ParentWindow = window;
            int TabIndex = 0;
            // Clearing the container and recreating Properties lets the grid be rebuilt for a new
            // property set.
            Container.Children.Clear();

            Properties = new List<EntityProperty>();
            
            foreach (EntityProperty property in properties)
            {
                // A list property with no choices gets no row at all.
                if ((property.ControlType == EntityPropertyType.ListBox) &&
                    ((property.ListItems == null) || (property.ListItems.Count == 0)))
                    continue;
                
                Properties.Add(property);
                // Post-increment gives the first row tab index 0, the next 1, and so on in list
                // order.
                Container.Children.Add(property.GetUserInterface(TabIndex++, this));
            }
        }

        //-------------------------------------------------------------------------------
        public void ResetProperties(string xml)
        {
            // Every control is returned to its empty state first, because SetPropertiesFromXML
            // only touches IDs present in the XML; without this step, rows missing from the new
            // XML would keep their old values.
            foreach (EntityProperty property in Properties)
            {
                switch (property.ControlType)
                {
                    // TEXT BOX   
                    case EntityPropertyType.TextBox:
                        property.TextBox.Text = "";
                        break;

                    // NUMBER BOX
                    case EntityPropertyType.NumberBox:
                        property.NumberBox.OriginalAmount = 0.0m;
                        break;

                    // DATE BOX
                    case EntityPropertyType.DateBox:
                        property.DateBox.ClearDate();
                        break;

                    // LIST BOX (COMBO BOX)
                    case EntityPropertyType.ListBox:
                        // The last item is the "(None)" entry appended in GetUserInterface.
                        property.ComboBox.SelectedIndex = property.ListItems.Count - 1;
                        break;

                    // CHECK BOX
                    case EntityPropertyType.CheckBox:
                        property.CheckBox.IsChecked = null;
                        break;
                }
            }
            SetPropertiesFromXML(xml);
        }

        //-------------------------------------------------------------------------------
        public void SetPropertiesFromXML(string xml)
        {           
            // Null or empty XML leaves the rows unchanged.
            if (!String.IsNullOrEmpty(xml))
            {
                try
                {
                    // Descendants matches P elements at any depth, so the name of the root element
                    // is not checked.
                    var q =
                        from p in XDocument.Parse(xml).Descendants("P")
                        select (p);
                    foreach (var record in q)
                    {
                        XElement IDElement = record.Element("I");
                        XElement ValueElement = record.Element("V");
                        if ((IDElement != null) && (!String.IsNullOrEmpty(IDElement.Value))  &&
                            (ValueElement != null) && (!String.IsNullOrEmpty(ValueElement.Value)))
                        {
                            SetProperty(IDElement.Value, ValueElement.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    ParentWindow.Invalidate();
                    // Entries applied before the failure stay applied.
                    LastXMLError = ex.Message + "\n" + ex.StackTrace;
                    MessageBox.Show("Properties : Data is invalid !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        //-------------------------------------------------------------------------------
        public void SetPropertiesFromTable(DataTable T)
        {
            try
            {
                // The string casts throw for DBNull or non-string cells; the catch then ends the
                // loop and leaves earlier rows applied.
                foreach (DataRow R in T.Rows)
                {
                    string IDElement = (string)R["ID"];
                    string ValueElement = (string)R["VALUE"];
                    if ((!String.IsNullOrEmpty(IDElement) && (!String.IsNullOrEmpty(ValueElement))))
                    {
                        SetProperty(IDElement, ValueElement);
                    }
                }
            }
            catch (Exception ex)
            {
                ParentWindow.Invalidate();
                // Errors here go to ErrorStrings.LastGeneralError, not to LastXMLError.
                ErrorStrings.LastGeneralError = ex.Message + "\n" + ex.StackTrace;
                MessageBox.Show("Properties : Data is invalid !", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        //-------------------------------------------------------------------------------
        public void SetProperty(string IDString, string ValueString)
        {
            int PropertyID = 0;
            // A non-numeric ID is ignored.
            if (int.TryParse(IDString, out PropertyID))
            {
                foreach (EntityProperty property in Properties)
                {
                    // Only the first property with a matching ID is set, after which the method
                    // returns.
                    if (property.ID == PropertyID)
                    {
                        switch (property.ControlType)
                        {
                            // TEXT BOX   
                            case EntityPropertyType.TextBox:
                                property.TextBox.Text = ValueString;
                                break;

                            // NUMBER BOX
                            case EntityPropertyType.NumberBox:
                                decimal DecimalValue = 0.0m;
                                // Text that does not parse as a decimal leaves the box unchanged.
                                if (decimal.TryParse(ValueString, out DecimalValue))
                                {
                                    property.NumberBox.OriginalAmount = DecimalValue;
                                }
                                break;

                            // DATE BOX
                            case EntityPropertyType.DateBox:
                                if (!string.IsNullOrEmpty(ValueString))
                                {
                                    property.DateBox.Date = Utility.GetDateFromString(ValueString);
                                }
                                break;

                            // LIST BOX (COMBO BOX)
                            case EntityPropertyType.ListBox:
                                // The item is selected by matching its string; if nothing ends up
                                // selected, the index falls back to "(None)".
                                property.ComboBox.SelectedItem = ValueString;
                                if (property.ComboBox.SelectedIndex < 0)
                                {
                                    property.ComboBox.SelectedIndex = property.ListItems.Count - 1;
                                }
                                break;

                            // CHECK BOX
                            case EntityPropertyType.CheckBox:
                                bool BooleanValue = false;
                                // Accepts "True" or "False" in any letter case, as ReadValue
                                // writes them; any other text leaves the box unchanged.
                                if (bool.TryParse(ValueString, out BooleanValue))
                                {
                                    property.CheckBox.IsChecked = BooleanValue;
                                }
                                break;
                        }
                        return;
                    }
                }
            }
        }

        //-------------------------------------------------------------------------------
        public string GetProperties()
        {
            System.Text.StringBuilder propertiesXML = new System.Text.StringBuilder();
            propertiesXML.Append("<Properties>");

            for (int i = 0; i < Properties.Count; i++)
            {
                Properties[i].ReadValue();
                // Empty or whitespace-only values are omitted, which is how a property is ignored.
                // For example, ID 7 holding A&B gives <P><I>7</I><V>A&amp;B</V></P>.
                if (!string.IsNullOrEmpty(Properties[i].Value.Trim()))
                {
                    propertiesXML.Append("<P>");
                    propertiesXML.Append("<I>");
                    propertiesXML.Append(Properties[i].ID.ToString());
                    propertiesXML.Append("</I>");
                    propertiesXML.Append("<V>");
                    // The value is XML-escaped so text with < or & can be read back by
                    // SetPropertiesFromXML.
                    propertiesXML.Append(new XText(Properties[i].Value).ToString());
                    propertiesXML.Append("</V>");
                    propertiesXML.Append("</P>");
                }
            }

            propertiesXML.Append("</Properties>");
            return propertiesXML.ToString();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The hint matches the output rules: GetProperties drops empty values, and ReadValue
            // turns (None) into an empty string.
            Info.Text = "Press TAB or Shift+TAB keys to move between properties. To ignore a property remove all characters, including zeros, from a text input field or select (None) from a list.";

        }
    }
}
