/*
 * Provides the shared cell-list machinery: six row templates, typed factory methods for cell data,
 * and the edit sequence that reports user changes through OnCellEvent. The constructor builds the
 * templates once, and CreateDataTemplateSelector hands them to every selector it makes. Each AddX
 * method constructs one kind of NordelixCellData and passes it to the virtual Add, so the subclass
 * decides how the cell is stored. A changed cell calls CellChanged, which runs CellEdited.
 * CellEdited raises Compare and, if needed, GetValue and Consequence, but only while Editmode is
 * true. The list operations here are empty stubs that subclasses such as NordelixCellList
 * override.
 */
using System;
using NORDELIX.Sys;
using Xamarin.Forms;
using App = NORDELIX.Soft.App;

namespace NORDELIX.Cells
{
    public class NordelixCellListBase
    {
        /// <summary>
        /// Built once in SetupDataTemplates and shared by every selector this instance creates.
        /// </summary>
        protected DataTemplate categoryTemplate;
        protected DataTemplate textTemplate;
        protected DataTemplate switchTemplate;
        protected DataTemplate switchAndTextTemplate;
        protected DataTemplate imageTemplate;
        protected DataTemplate rightButtonTemplate;
        /// <summary>
        /// Gates edit handling. While it is false, CellEdited returns false and does nothing. It
        /// starts false, so the owner must set it true before user edits are reported.
        /// </summary>
        public bool Editmode;
        /// <summary>
        /// One callback receives every event kind, told apart by the args' EventID. Answers come
        /// back through args.Result.
        /// </summary>
        public EventHandler<NordelixCellEventArgs> OnCellEvent;
        
        /// <summary>
        /// The templates are built before the handler is stored. They do not depend on the handler.
        /// </summary>
        public NordelixCellListBase(EventHandler<NordelixCellEventArgs> AOnCellEvent = null)
        {
            SetupDataTemplates();
            this.OnCellEvent = AOnCellEvent;
            Editmode = false;
        }

        public virtual void InitListView(ListView AListview, EventHandler<ItemTappedEventArgs> AOnTapped)
        {
        }

        /// <summary>
        /// Each call returns a new selector, but all selectors point to the same six template
        /// instances. The selector chooses which of them a given cell uses.
        /// </summary>
        public NordelixCellDataTemplateSelector CreateDataTemplateSelector()
        {
            return new()
            {
                CategoryTemplate = categoryTemplate,
                TextTemplate = textTemplate,
                SwitchTemplate = switchTemplate,
                SwitchAndTextTemplate = switchAndTextTemplate,
                ImageTemplate = imageTemplate,
                RightButtonTemplate = rightButtonTemplate
            };
        }
        
        protected void SetupDataTemplates()
        {
            // Category Datatemplate
            categoryTemplate = new DataTemplate(() =>
            {
                // Colors and design flags are read from App when each row is created, not when the
                // template is defined.
                var categoryView = new StackLayout() { BackgroundColor = App.AppColor.CategoryBackground };
                
                // The optional top and bottom lines are 1-unit-high black rectangles placed above
                // and below the title.
                if (App.AppDesign.CategoryTopShape)
                {
                    var topLine = new Xamarin.Forms.Shapes.Rectangle();
                    topLine.HeightRequest = 1;
                    topLine.BackgroundColor = Color.Black;
                    categoryView.Children.Add(topLine);
                }

                // The title is 1.2 times the default size. For example, a default of 15 gives 18.
                var nameLabel = new Label() { FontSize = 1.2 * AppCore.DefaultFontSize, TextColor = App.AppColor.CategoryText }; 
                // Bindings use property-name strings that are resolved at runtime against the
                // row's cell data. They must match the cell data's property names exactly.
                nameLabel.SetBinding(Label.TextProperty, "Title");
                categoryView.Children.Add(nameLabel);

                if (App.AppDesign.CategoryBottomShape)
                {
                    var bottomLine = new Xamarin.Forms.Shapes.Rectangle();
                    bottomLine.HeightRequest = 1;
                    bottomLine.BackgroundColor = Color.Black;
                    categoryView.Children.Add(bottomLine);
                }
                
                // Binding IsVisible on the layout lets a cell hide its content while its row stays
                // in the list.
                categoryView.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");

                return new ViewCell { View = categoryView };
            });

            // Datatemplate Text
            textTemplate = new DataTemplate(() =>
            {
                var captionLabel = new Label() { FontAttributes = FontAttributes.Bold, TextColor = App.AppColor.ListItemTitle, FontSize = AppCore.DefaultFontSize, MinimumHeightRequest = AppCore.DefaultFontSize };
                captionLabel.SetBinding(Label.TextProperty, "Title");
                captionLabel.SetBinding(Label.TextColorProperty, "TitleColor");
                var valueLabel = new Label() { TextColor = App.AppColor.ListItemText, FontSize = AppCore.DefaultFontSize, MinimumHeightRequest = AppCore.DefaultFontSize };
                valueLabel.SetBinding(Label.TextProperty, "Detail");
                // DetailStyle lets the cell data switch the value text between bold, italic or
                // normal.
                valueLabel.SetBinding(Label.FontAttributesProperty, "DetailStyle");

                var verticalStackLayout = new StackLayout() { Padding = 5, BackgroundColor = App.AppColor.Background };
                verticalStackLayout.Children.Add(captionLabel);
                verticalStackLayout.Children.Add(valueLabel);
                verticalStackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");
       
                return new ViewCell { View = verticalStackLayout };           
            });

            // Datatemplate Switch
            switchTemplate = new DataTemplate(() =>
            {
                var label = new Label() { FontAttributes = FontAttributes.Bold, TextColor = App.AppColor.ListItemTitle, FontSize = AppCore.DefaultFontSize };
                label.SetBinding(Label.TextProperty, "Title");
                label.SetBinding(Label.TextColorProperty, "TitleColor");
                var switchbutton = new Switch();
                // Switch.IsToggled binds two-way by default, so toggling writes straight back into
                // the cell data's IsToogled property.
                switchbutton.SetBinding(Switch.IsToggledProperty, "IsToogled");
                switchbutton.HorizontalOptions = LayoutOptions.Start;
                
                var stackLayout = new StackLayout() { BackgroundColor = App.AppColor.Background, Padding = 5 };
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(switchbutton);
                stackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");

                return new ViewCell { View = stackLayout };           
            });
           
           // Datatemplate SwitchAndText
           switchAndTextTemplate = new DataTemplate(() =>
            {
                // A single row with two columns: an auto-width column for the switch and a star
                // column that takes the remaining width for the caption and value.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                
                var switchbutton = new Switch() { Margin = new Thickness(5, 0) };
                switchbutton.SetBinding(Switch.IsToggledProperty, "IsToogled");
                switchbutton.VerticalOptions = LayoutOptions.Center;
                // Grid.Children.Add(view, column, row) puts the switch in column 0 and the text in
                // column 1.
                grid.Children.Add(switchbutton, 0, 0);

                var captionLabel = new Label() { FontAttributes = FontAttributes.Bold, TextColor = App.AppColor.ListItemTitle, FontSize = AppCore.DefaultFontSize };
                captionLabel.SetBinding(Label.TextProperty, "Title");
                captionLabel.SetBinding(Label.TextColorProperty, "TitleColor");
                var valueLabel = new Label() { TextColor = App.AppColor.ListItemText, FontSize = AppCore.DefaultFontSize };
                valueLabel.SetBinding(Label.TextProperty, "Detail");
                valueLabel.SetBinding(Label.FontAttributesProperty, "DetailStyle");
                var verticalStackLayout = new StackLayout() { Padding = 5, BackgroundColor = App.AppColor.Background };
                verticalStackLayout.Children.Add(captionLabel);
                verticalStackLayout.Children.Add(valueLabel);   
                grid.Children.Add(verticalStackLayout, 1, 0);
                
                return new ViewCell { View = grid };           
            });
            
            // Datatemplate Image
            imageTemplate = new DataTemplate(() =>
            {
                var captionLabel = new Label() { FontAttributes = FontAttributes.Bold, TextColor = App.AppColor.ListItemTitle, FontSize = AppCore.DefaultFontSize };
                captionLabel.SetBinding(Label.TextProperty, "Title");
                captionLabel.SetBinding(Label.TextColorProperty, "TitleColor");
                // The image is 52 units high and left-aligned. The Detail property supplies its
                // source.
                var image = new Image() { HeightRequest = 52, HorizontalOptions = LayoutOptions.Start };
                image.SetBinding(Image.SourceProperty, "Detail");
                var verticalStackLayout = new StackLayout() { BackgroundColor = App.AppColor.Background, Padding = 5 };
                verticalStackLayout.Children.Add(captionLabel);
                verticalStackLayout.Children.Add(image);   
                verticalStackLayout.SetBinding(StackLayout.IsVisibleProperty, "IsVisible");

                return new ViewCell { View = verticalStackLayout };           
            });
            
            // Datatemplate RightButton
            rightButtonTemplate = new DataTemplate(() =>
            {
                // The reverse of the switch-and-text layout: the star column holds the caption,
                // and the auto column on the right holds a 52 by 52 image.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

                var captionLabel = new Label() { VerticalOptions = LayoutOptions.Center, FontAttributes = FontAttributes.Bold, TextColor = App.AppColor.ListItemTitle, FontSize = AppCore.DefaultFontSize };
                captionLabel.SetBinding(Label.TextProperty, "Title");
                captionLabel.SetBinding(Label.TextColorProperty, "TitleColor");
                grid.Children.Add(captionLabel, 0, 0);

                var image = new Image() { WidthRequest = 52, HeightRequest = 52 };
                image.SetBinding(Image.SourceProperty, "Detail");
                grid.Children.Add(image, 1, 0);
                
                return new ViewCell { View = grid };                     
            });
        }

        /// <summary>
        /// Only acts while Editmode is on and the switch's binding context is a NordelixCellData.
        /// Any exception from the cast or the handler is swallowed.
        /// </summary>
        private void SwitchButtonToggled(object? sender, ToggledEventArgs e)
        {
            if (Editmode)
            {
                try
                {
                    // The 'as' cast yields null for any binding context that is not a
                    // NordelixCellData, and in that case no event is raised.
                    var cellData = ((Switch)sender).BindingContext as NordelixCellData;

                    if (cellData != null)
                    {
                        if (OnCellEvent != null)
                        {
                            OnCellEvent(cellData, new NordelixCellEventArgs(Params.EFCT.Edited) { ID = cellData.ID});           
                        }
                    };
                }
                catch
                {
                }
            }
        }

        // Editevent bei Reihenfolge
        public bool CellEdited(NordelixCellData ACellData)
        {
            // Editmode is cleared while the sequence runs. Any OnChanged raised by values the
            // handler writes back then finds Editmode false and returns at once instead of
            // recursing.
            if (Editmode)
            {
                Editmode = false; 
                try
                {
                    // A single args object carries all three events. Only EventID changes, and
                    // Result from Compare is still set when GetValue runs.
                    var args = new NordelixCellEventArgs(Params.EFCT.None);
                    
                    args.ID = ACellData.ID;
                    args.EventID = Params.EFCT.Compare;
             
                    OnCellEvent(ACellData, args);

                    // GetValue and then Consequence run, in that order, only if the handler left
                    // Result false after Compare.
                    if (!args.Result)
                    {
                        args.EventID = Params.EFCT.GetValue;
                        OnCellEvent(ACellData, args);

                        args.EventID = Params.EFCT.Consequence;
                        OnCellEvent(ACellData, args); 
                    }
                } 
                catch  {}
                Editmode = true;
               // True means the edit was processed. False means Editmode was off and the call was
               // ignored.
               return true;
            }
            return false;
        }
        
        /// <summary>
        /// Assigned as each cell's OnChanged delegate by Add. The result of CellEdited is
        /// discarded.
        /// </summary>
        protected void CellChanged(NordelixCellData cell)
        {
            this.CellEdited(cell);
        }  

        /// <summary>
        /// The base versions of these list operations do nothing. NordelixCellList overrides all of
        /// them except AddGroup.
        /// </summary>
        public virtual void SetCaptions()
        {
        }

        public virtual void SetParams(bool ASetCaption = false, int AGroupID = -1)
        {
        }

        public virtual void SetParam(int AParamID, bool ASetCaption = false, int AGroupID = -1)
        {
        }

        public virtual void AddGroup(int AGroupID)
        {
        }

        public virtual void ResetGroup(int AGroupId)
        {
        }
        
        /// <summary>
        /// The base keeps no cells, so the lookup always fails.
        /// </summary>
        public virtual NordelixCellData? FindData(int AID, int AGroupID = -1)
        {
            return(null);
        }

        /// <summary>
        /// Only wires the cell's change callback and does not store the cell. An override must keep
        /// the cell itself and also set OnChanged, as NordelixCellList does.
        /// </summary>
        public virtual NordelixCellData Add(int AGroupID, NordelixCellData ACellData)
        {
            ACellData.OnChanged = CellChanged;
            return (ACellData);
        }
        
        /// <summary>
        /// Every AddX method follows this pattern: construct one cell-data type with the given id
        /// and group, set Editable, and return whatever the virtual Add returns. Categories default
        /// to non-editable. All the other kinds default to editable.
        /// </summary>
        public NordelixCellData AddCategory(int AID, int AGroupID, bool AEditable = false)
        {
            var cellData = new NordelixCellDataCategory(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));
        }
        
        public NordelixCellData AddText(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataText(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));
        }

        /// <summary>
        /// Constructed and added the same way as a text cell. Only the cell-data type differs.
        /// </summary>
        public NordelixCellData AddPassword(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataPassword(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));
        }
        
        public NordelixCellData AddPicker(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataPicker(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));            
        }

        /// <summary>
        /// AID identifies the cell for FindData, SetParam and every OnCellEvent. Duplicate ids are
        /// not rejected here.
        /// </summary>
        public NordelixCellData AddTextAndPicker(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataTextAndPicker(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                        
        }
        
        public NordelixCellData AddIntEdit(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataIntEdit(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                    
        }

        public NordelixCellData AddFloatEdit(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataFloatEdit(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                
        }

        public NordelixCellData AddRangeEdit(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataRangeEdit(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }

        /// <summary>
        /// The switch row's IsToogled binding writes toggles into this cell data. Whether that
        /// raises OnChanged is decided by the cell-data class.
        /// </summary>
        public NordelixCellData AddSwitch(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataSwitch(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }

        public NordelixCellData AddSwitchAndText(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataSwitchAndText(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                    
        }
        
        public NordelixCellData AddDate(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataDate(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }
        
        public NordelixCellData AddDateAndTime(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataDateAndTime(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }

        public NordelixCellData AddTimeSpan(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataTimeSpan(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }

        public NordelixCellData AddTimeFrame(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataTimeFrame(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }
        
        /// <summary>
        /// Image cells hand their Detail value to the template's Image as its source.
        /// </summary>
        public NordelixCellData AddImage(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataImage(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }
        
        /// <summary>
        /// The right-button template shows the title on the left and the Detail image in the right
        /// column.
        /// </summary>
        public NordelixCellData AddRightButton(int AID, int AGroupID, bool AEditable = true)
        {
            var cellData = new NordelixCellDataRightButton(AID, AGroupID) { Editable = AEditable };
            return (Add(AGroupID, cellData));                                                        
        }
    }
}
