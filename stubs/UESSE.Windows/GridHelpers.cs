// Stand-in for the maker's grid helpers (UESSE.Touch.Windows): the grid's column layout to and
// from an XML file, and its visible columns exported to CSV or to an Excel XML spreadsheet.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Settings;

namespace UESSE.Touch.Windows
{
    public static class DataGridControlExtensions
    {
        public static void LoadUserSettingsFromXml(this DataGridControl grid, string sFileName, StringBuilder sbError)
        {
            if (!File.Exists(sFileName))
            {
                return;
            }
            try
            {
                var settings = XDocument.Load(sFileName).Root.Elements("Column")
                    .Select(e => new { Element = e, Column = grid.Columns.FirstOrDefault(c => c.FieldName == (string)e.Attribute("FieldName")) })
                    .Where(s => s.Column != null).ToList();
                foreach (var s in settings.OrderBy(s => (int?)s.Element.Attribute("VisiblePosition") ?? int.MaxValue))
                {
                    if (s.Element.Attribute("Width") != null)
                    {
                        s.Column.Width = new DataGridLength((double)s.Element.Attribute("Width"));
                    }
                    if (s.Element.Attribute("Visible") != null)
                    {
                        s.Column.Visible = (bool)s.Element.Attribute("Visible");
                    }
                    if (s.Element.Attribute("VisiblePosition") != null)
                    {
                        s.Column.VisiblePosition = (int)s.Element.Attribute("VisiblePosition");
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is FormatException || ex is UnauthorizedAccessException)
            {
                sbError.AppendLine(sFileName + ": " + ex.Message);
            }
        }

        public static void SaveUserSettingsToXml(this DataGridControl grid, string sFileName, UserSettings settings, StringBuilder sbError)
        {
            var root = new XElement("UserSettings");
            foreach (Column column in grid.Columns)
            {
                var element = new XElement("Column", new XAttribute("FieldName", column.FieldName));
                if (settings.HasFlag(UserSettings.ColumnPositions))
                {
                    element.Add(new XAttribute("VisiblePosition", column.VisiblePosition));
                }
                if (settings.HasFlag(UserSettings.ColumnWidths) && column.Width.IsAbsolute)
                {
                    element.Add(new XAttribute("Width", column.Width.Value));
                }
                if (settings.HasFlag(UserSettings.ColumnVisibilities))
                {
                    element.Add(new XAttribute("Visible", column.Visible));
                }
                root.Add(element);
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFileName)));
                new XDocument(root).Save(sFileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                sbError.AppendLine(sFileName + ": " + ex.Message);
            }
        }

        /// <summary>The visible columns' titles, then one line a row, separated by the culture's list separator.</summary>
        public static void ExportToCsv(this DataGridControl grid, string sFileName)
        {
            string sSep = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            List<Column> columns = VisibleColumns(grid);
            var sb = new StringBuilder();
            sb.AppendLine(string.Join(sSep, columns.Select(c => CsvField(Convert.ToString(c.Title ?? c.FieldName), sSep))));
            foreach (object item in grid.Items)
            {
                sb.AppendLine(string.Join(sSep, columns.Select(c => CsvField(Convert.ToString(c.GetCellValue(item)), sSep))));
            }
            File.WriteAllText(sFileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>The visible columns' titles, then one row an item, as an XML spreadsheet that Excel opens.</summary>
        public static void ExportToExcel(this DataGridControl grid, string sFileName)
        {
            XNamespace ss = "urn:schemas-microsoft-com:office:spreadsheet";
            List<Column> columns = VisibleColumns(grid);
            Func<object, XElement> cell = value => new XElement(ss + "Cell", new XElement(ss + "Data",
                new XAttribute(ss + "Type", IsNumber(value) ? "Number" : "String"),
                IsNumber(value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Convert.ToString(value)));
            var table = new XElement(ss + "Table", new XElement(ss + "Row", columns.Select(c => cell(Convert.ToString(c.Title ?? c.FieldName)))));
            foreach (object item in grid.Items)
            {
                table.Add(new XElement(ss + "Row", columns.Select(c => cell(c.GetCellValue(item)))));
            }
            var workbook = new XDocument(new XProcessingInstruction("mso-application", "progid=\"Excel.Sheet\""),
                new XElement(ss + "Workbook", new XAttribute(XNamespace.Xmlns + "ss", ss.NamespaceName),
                    new XElement(ss + "Worksheet", new XAttribute(ss + "Name", "Foglio1"), table)));
            workbook.Save(sFileName);
        }

        private static List<Column> VisibleColumns(DataGridControl grid)
        {
            return grid.Columns.Where(c => c.Visible).OrderBy(c => c.VisiblePosition).ToList();
        }

        private static string CsvField(string sValue, string sSep)
        {
            return sValue.Contains(sSep) || sValue.Contains("\"") || sValue.Contains("\n") ? "\"" + sValue.Replace("\"", "\"\"") + "\"" : sValue;
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is double || value is decimal || value is float || value is short;
        }
    }
}
