/*
 * Builds the routing grid in code: a title column, 32 output columns and 27 rows. It holds one
 * radio button per output and input pair, whose Tag is "output::input". The buttons of one output
 * share a group name, so only one input per output can be checked. SetDefaults checks the buttons
 * that match the Router's stored selections. A click parses the Tag and sends that selection
 * through the Model.
 */
namespace AmpMonitor.Features.MatrixRouter
{
    using AmpMonitor.Infrastructure;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    public class Presenter : AbstractPresenter<Model, View>
    {
        private readonly Dictionary<string, RadioButton> mButtonStore = new Dictionary<string, RadioButton>();

        public Presenter()
        {
            this.Model = new Model();

            // The grid has to exist before SetDefaults, which looks its buttons up in
            // mButtonStore.
            this.CreateGrid(this.View.Root);
            SetDefaults();
        }

        private void SetDefaults()
        {
            // For each output 1 to 32, picks the input that equals the stored selection; inputs 0
            // to 25 match the 26 buttons per output, so a stored value outside that range checks
            // nothing.
            var buttonIds = from output in Enumerable.Range(1, 32)
                            from input in Enumerable.Range(0, 26)
                            let cell = new { input, tagName = string.Format("{0}::{1}", output, input) }
                            where cell.input == Model.GetOutputValue(output)
                            select cell.tagName;

            foreach (var tagName in buttonIds)
            {
                mButtonStore[tagName].IsChecked = true;
            }
        }

        private void CreateGrid(Grid root)
        {
            // Labels may be added before the rows and columns exist, because Grid.SetColumn and
            // SetRow only record a position that layout applies later.
            CreateRowTitles(root, 8, 16);
            CreateColumnTitles(root, 16, 16);

            var titleColumn = new ColumnDefinition {MinWidth = 70};
            root.ColumnDefinitions.Add(titleColumn);
            // Column 0 holds titles, and columns 1 to 32 hold outputs, matching the column
            // CreateGroup uses for each output number.
            for( var d = 1; d < 33; d++ )
            {
                root.ColumnDefinitions.Add(new ColumnDefinition());
            }

            // Row 0 holds column titles; rows 1 to 26 hold Mute, the 24 inputs and Test Tone.
            for(var d = 0; d < 27; d++)
            {
                root.RowDefinitions.Add( new RowDefinition() );
            }

            for (var d = 0; d < 32; d++)
            {
                // An inputTotal of 27 yields 26 buttons per output, for inputs 0 to 25.
                CreateGroup(root, (d + 1), 27);
            }
        }

        private static void CreateColumnTitles(Grid grid, int locals, int cobraNets)
        {
            // With 16 and 16, the plain numbers 1 to 16 fill columns 1 to 16, and C1 to C16 fill
            // columns 17 to 32.
            var colPos = 0;
            for (var d = 0; d < locals; d++)
            {
                CreateLabel(grid, (colPos + 1), 0, (d + 1).ToString());
                colPos++;
            }

            for (var d = 0; d < cobraNets; d++)
            {
                CreateLabel(grid, (colPos + 1), 0, ("C"+(d + 1).ToString()));
                colPos++;
            }

        }

        private static void CreateRowTitles(Grid grid, int locals, int cobraNets)
        {
            //col 0 
            CreateLabel(grid, 0, 1, "Mute");

            //**** starts at row 2 ***
            var rowPos = 0;
            for (var d = 0; d < locals; d++)
            {
                CreateLabel(grid, 0, (rowPos + 2), ("Local In " + (d + 1)));
                rowPos++;
            }
            for (var d = 0; d < cobraNets; d++)
            {
                CreateLabel(grid, 0, (rowPos + 2), ("CobraNet " + (d + 1)));
                rowPos++;
            }

            CreateLabel(grid, 0, (rowPos + 2), "Test Tone");
        
        }

        private static void CreateLabel(Grid grid, int col, int row, string headingText)
        {
            var label = new TextBlock { FontSize = 10, Text = headingText};
            // Only title cells in row 0 or column 0 are centred; other labels keep the default
            // alignment.
            if (row == 0 || col == 0)
            {
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.VerticalAlignment = VerticalAlignment.Center;
            }

            grid.Children.Add(label);
            Grid.SetColumn(label, col);
            Grid.SetRow(label, row);
        }

        private void CreateGroup(Grid grid, int output, int inputTotal)
        {
            for(var d = 0; d < (inputTotal -1); d++)
            {
                // This format must match the split in OnButtonClicked and the keys built in
                // SetDefaults.
                var tagName = string.Format("{0}::{1}", output, d);
                var button = CreateButton(output);
                button.Click += OnButtonClicked;
                button.Tag = tagName;

                // Add throws on a duplicate key, so CreateGroup can run only once per output.
                this.mButtonStore.Add(tagName, button);

                grid.Children.Add(button);
                Grid.SetColumn(button, output);
                // The row is the input plus 1 because row 0 holds the column titles.
                Grid.SetRow(button, d + 1);
            }
        }

        private void OnButtonClicked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;
            if (button == null)
            {
                return;
            }

            var buttonValue = button.Tag.ToString();
            if (string.IsNullOrEmpty(buttonValue))
            {
                return;
            }

            // Example: "5::12" split on ':' with empty entries removed gives "5" and "12".
            var stringArgs = buttonValue.Split(new[] {':'}, System.StringSplitOptions.RemoveEmptyEntries);
            if (stringArgs.Length != 2)
            {
                return;
            }

            var output = stringArgs[0].ToInt();
            var input = stringArgs[1].ToInt();

            Model.SetOutput(output, input);
        }

        private static RadioButton CreateButton(int output)
        {
            // The group name is the output number, so each output column is its own exclusive
            // choice.
            return new RadioButton { GroupName = (output).ToString(), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        }
    }
}
