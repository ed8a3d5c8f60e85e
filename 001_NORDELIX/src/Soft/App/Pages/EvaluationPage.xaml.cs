/*
 * Drives the evaluation screen for logged measurement data. It loads the logger's evaluation
 * assistant and lets the user pick a chapter. That chapter's records are shown as a text table or
 * as a touch-zoomable chart, with a test protocol for sessions that are test-evaluable. Choosing a
 * chapter rebuilds the records, the table and the chart ranges; channel, time-mark and print
 * choices go through modal pages whose close callbacks write back into the assistant's channels
 * and redraw. MainControl's current page id is set before each modal opens and restored in its
 * callback, and that id also stops the same modal from being pushed twice. PDF export runs from
 * print options through a save-or-mail choice and a storage permission check into SaveAsPdf.
 */
using NORDELIX.DL.Evaluation.Channels;
using NORDELIX.Sys.Printer;
using NORDELIX.Soft.App.Evaluation;
using NORDELIX.DORREVAN;
using NORDELIX.DORREVAN.Print;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using NORDELIX.DL;
using Xamarin.Forms;
using NORDELIX.DL.Evaluation;
using NORDELIX.DL.Storage;
using NORDELIX.DORREVAN.Base;
using TouchTracking;
using Xamarin.Essentials;

namespace NORDELIX.Soft.App.Pages
{
    public partial class EvaluationPage : ContentPage
    {
        /// <summary>
        /// Shared application controller; its Pages.Current is the page-id bookkeeping that each
        /// modal open and close on this page updates, and it also supplies the settings used by the
        /// chart and the PDF export.
        /// </summary>
        private readonly MainControl mctrl;
        /// <summary>
        /// The view being shown, Table or Graph; UpdateLayout changes it, and the modal close
        /// callbacks set Pages.Current back to it.
        /// </summary>
        private ProgPageID pageid;
        /// <summary>
        /// Owner's callback, invoked only from BtnBackPressed and always with result OK.
        /// </summary>
        private EventHandler<PageClosedEventArgs> onClosed;
        /// <summary>
        /// Set after the first OnAppearing, so the chapter picker is filled and hooked up once and
        /// not again on each return from a modal page.
        /// </summary>
        bool appeared;

        private DL.Logger logger;
        private DL.Evaluation.Assistant assistant;
        /// <summary>
        /// Per-session state: the selected chapter, its measurement records, the test protocol,
        /// page size and orientation. The table, the chart and the PDF export all read it.
        /// </summary>
        private EvalSession Current;

        /// <summary>
        /// On-screen chart state shared by painting, touch handling and the single-chart PDF page;
        /// its Canvas is replaced on every BuildGraphGrid.
        /// </summary>
        private Graphic Graphic;
        private Collection<MeasRecLink> MeasRecLinks;

        /// <summary>
        /// Argument objects of the open selection pages, kept in fields so the close callbacks can
        /// read the user's choices back; selectGraphAxis records which Y axis the graph selection
        /// is for.
        /// </summary>
        private SelectChannelArgs selectedCols;
        private SelectChannelArgs selectGraph;
        private DisplayYAxis selectGraphAxis;

        /// <summary>
        /// Page id restored at each step of the PDF export chain: Graph or Table when export starts
        /// from the chart button, DORREVAN when it starts from the protocol page.
        /// </summary>
        private ProgPageID pdfcallerpageid;
        private SelectChannelArgs selectedTimeMarks;

        /// <summary>
        /// Sets up colours, fetches the evaluation assistant from the current logger, publishes it
        /// in Variables and creates the session. Only N7 devices get a specialization.
        /// TestEvaluable becomes true only when the variation is RLBK4 and the test type is
        /// available. Every other device leaves it false, which hides the protocol button and the
        /// time marks. The chapter itself is chosen later, in OnAppearing.
        /// </summary>
        public EvaluationPage(ProgPageID APageID, EventHandler<PageClosedEventArgs> AOnClosed)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // Keeps the padding from the markup and adds the app-wide top padding to it, since the
            // navigation bar above is hidden.
            Padding = new Thickness(Padding.Left, Padding.Top + NORDELIX.Sys.AppCore.PageTopPadding, Padding.Right, Padding.Bottom);

            mctrl = MainControl.GetInstance();
            pageid = APageID;
            onClosed = AOnClosed;
            appeared = false;

            BackgroundColor = AppColor.Background;
            toolbarHeader.BackgroundColor = AppColor.PageToolbar;
            pickerChapter.BackgroundColor = AppColor.PagePicker;
            pickerChapter.TextColor = AppColor.PagePickerText;
            toolbarTable.BackgroundColor = Color.Transparent;

            logger = mctrl.LoggerManager.GetLogger();
            assistant = logger.PrepareEvaluation();
            Variables.Assistant = assistant;

            Current = new EvalSession(logger, assistant);
            if(logger.DevClass == DeviceClass.N7)
            {
                Current.Specialization = new NORDELIX.DL.Specialization.Specialization(logger.DevClass, ((NORDELIX.DL.N7.Datalogger)logger.Device).Extension);
                Current.TestEvaluable = (Current.Specialization.Variation == NORDELIX.DL.Specialization.Variation.RLBK4) && mctrl.TestTypeIsAvailableInEvaluation(DORREVAN.Protocol.DetermineTestType(Current.Specialization));
            }

            // The chart starts with the assistant's saved display options. Time marks only count
            // when the session is test-evaluable, so a saved ShowTimeMarks has no effect
            // otherwise.
            Graphic = new NORDELIX.Soft.App.Evaluation.Graphic()
            {
                TimeWithMilliseconds = assistant.TimeWithMilliseconds,
                ShowGrid = assistant.ShowGrid,
                ShowTimeMarks = Current.TestEvaluable && assistant.ShowTimeMarks,
                TextSize = mctrl.Settings.GraphicFontSize
            };

            listviewTable.ItemTemplate = new MeasRecDataTemplateSelector();

            // Applies the starting view, so only the table part or only the graph part is visible
            // before the page is first shown.
            UpdateLayout(pageid);
        }

        /// <summary>
        /// Persists the assistant's parameters before closing. A failure while saving is swallowed,
        /// so the page can still be left, and the owner is always told OK.
        /// </summary>
        private void BtnBackPressed(object sender, EventArgs e)
        {
            try { logger.Storages.Evaluation.SaveParameters(assistant); } catch { }
            onClosed?.Invoke(this, new PageClosedEventArgs() { PageID = pageid, Result = ProgPageResult.OK });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            mctrl.Pages.Current = pageid;

            // Only on the first appearance: fill the chapter picker with the chapter titles and
            // select the stored chapter.
            if (!appeared)
            {
                int index = assistant.Chapters.IndexOf(assistant.SelectedChapter);
                // When the stored chapter is not in the list, the second chapter is preferred if
                // there is more than one, otherwise the first. Example: three chapters and no
                // match gives index 1.
                if (index < 0) index = (assistant.Chapters.Count > 1 ? 1 : 0);
                pickerChapter.Items.Clear();
                foreach (Chapter cp in assistant.Chapters)
                {
                    pickerChapter.Items.Add(cp.Title);
                }
                // The handler is attached before SelectedIndex is set, so setting the index raises
                // SelectedChapterChanged and loads that chapter's data through SelectChapter.
                pickerChapter.SelectedIndexChanged += this.SelectedChapterChanged;
                pickerChapter.SelectedIndex = index;
            }
            appeared = true;
       }

       /// <summary>
       /// Only a real size change rebuilds the button grid. The layout depends on landscape or
       /// portrait and on how many 50-unit buttons fit, so repeated allocations of the same size do
       /// nothing.
       /// </summary>
       protected override void OnSizeAllocated(double width, double height)
       {
            base.OnSizeAllocated(width, height);
            if (!Equals(Current.Width, width) || !Equals(Current.Height, height))
            {
                Current.Width = width;
                Current.Height = Height;
                BuildGraphGrid();
                UpdateLayout(pageid);
            }
        }

        /// <summary>
        /// Switches between the table and graph views and keeps Pages.Current in step. Each view
        /// shows the button that leads to the other view. The protocol button's header column is
        /// collapsed to zero width when the session is not test-evaluable, so no blank gap is left.
        /// </summary>
        private void UpdateLayout(ProgPageID PageID)
        {
            pageid = PageID;
            mctrl.Pages.Current = pageid;
            
            BtnTestProtocol.IsVisible = Current.TestEvaluable;
            toolbarHeader.ColumnDefinitions[2].Width = Current.TestEvaluable ? 52 : 0;

            BtnTable.IsVisible = pageid == ProgPageID.Graph;
            pageTable.IsVisible = pageid == ProgPageID.Table;

            BtnGraph.IsVisible = pageid == ProgPageID.Table;
            pageGraph.IsVisible = pageid == ProgPageID.Graph;
        }

        #region Common ---------------------------------------------------------

        private void SelectedChapterChanged(object sender, EventArgs e)
        {
            SelectChapter(pickerChapter.SelectedIndex);
        }

        /// <summary>
        /// Clamps the index into the chapter list (-1 becomes 0, an index past the end becomes the
        /// last), stores the chapter, then rebuilds the records and the test protocol before the
        /// table and chart are fed from them. The chart's time range is reset to the whole chapter.
        /// The left value range becomes the selected channel's device display range, or 0..0 when
        /// no channel is selected for the left axis.
        /// </summary>
        private void SelectChapter(int index)
        {
            index = Math.Max(index, 0);
            index = Math.Min(index, assistant.Chapters.Count - 1);
            Current.Chapter = assistant.Chapters[index];
            // Stored by ID so that OnAppearing can find the same chapter again on a later visit.
            assistant.SelectedChapter = Current.Chapter.ID;

            // Must run before BuildTable and the range setup below, which read
            // Current.MeasRecords.
            Current.BuildMeasVals();
            Current.PrepareTestProtocol();
            
            BuildTable();

            Graphic.DisplayRanges.From = Current.Chapter.From;
            Graphic.DisplayRanges.Until = Current.Chapter.Until;
            Graphic.LeftChannel = Current.SelectedChannel(NORDELIX.DL.Evaluation.DisplayYAxis.Left);
            if(Graphic.LeftChannel == null)
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, 0, 0);
            }
            else
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, Graphic.LeftChannel.Device.DisplayRange.Start, Graphic.LeftChannel.Device.DisplayRange.End);
            }

            Graphic.RightChannel = null; // vorerst keine Rechte Y-Achse
            if (Graphic.RightChannel == null)
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, 0, 0);
            }
            else
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, Graphic.RightChannel.Device.DisplayRange.Start, Graphic.RightChannel.Device.DisplayRange.End);
            }

            // Rebuilt so that the axis label row matches the newly selected left channel.
            BuildGraphGrid();
        }

        #endregion Common

        #region Table ----------------------------------------------------------

        private void BtnTablePressed(object sender, EventArgs e)
        {
            UpdateLayout(ProgPageID.Table);
        }

        /// <summary>
        /// Toggles between the single header line and the header with minimum, maximum and mean
        /// rows. Only the header is rebuilt, since the data rows do not change.
        /// </summary>
        private void BtnInfoPressed(object sender, EventArgs e)
        {
            assistant.ShowInfoValues = !assistant.ShowInfoValues;
            BuildTableHeader();
        }

        /// <summary>
        /// Lists every channel visible in standard mode, with its current table state preselected,
        /// and opens a multi-select page. The page is pushed only when the selection page is not
        /// already current, so repeated taps do not stack it.
        /// </summary>
        private void BtnSelectColsPressed(object sender, EventArgs e)
        {
            selectedCols = new SelectChannelArgs()
            {
                Title = Localization.Text(IDS.Kanal, true, ""),
                OnClosed = SelectColsPageClosed,
                MultiSelect = true
            };
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                Channel channel = assistant.Channels[i];
                if (channel.IsVisibleForUser(NORDELIX.DL.Evaluation.Mode.Standard))
                {
                    SelectChannelData st = new SelectChannelData();
                    st.Number = channel.ID.Number;
                    st.Title = channel.ID.Number.ToString() + ": " + channel.NameAndUnit("");
                    st.Selected = channel.Table.ShowState;
                    selectedCols.Channels.Add(st);
                }
            }

            if (mctrl.Pages.Current != ProgPageID.SelectChannels)
            {
                mctrl.Pages.Current = ProgPageID.SelectChannels;
                SelectChannelPage page = new SelectChannelPage(selectedCols);
                Navigation.PushModalAsync(page, true);
            }
        }

        /// <summary>
        /// Restores the page id first, then applies the choices only on OK. The update rebuilds UI,
        /// so it is run on the main thread when the callback arrives on another thread.
        /// </summary>
        void SelectColsPageClosed(object sender, PageClosedEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.Result == ProgPageResult.OK && selectedCols != null)
            {
                if (MainThread.IsMainThread)
                {
                    UpdateCols(selectedCols.Channels);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UpdateCols(selectedCols.Channels);
                    });
                }
            }
        }

        /// <summary>
        /// Matches each returned entry to channels by number and copies its Selected flag into that
        /// channel's table ShowState, then saves the channels and rebuilds the table. Channels that
        /// were not offered on the selection page keep their state.
        /// </summary>
        private void UpdateCols(ObservableCollection<SelectChannelData> Selected)
        {
            foreach (SelectChannelData sst in Selected)
            {
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    if(assistant.Channels[i].ID.Number == sst.Number)
                    {
                        assistant.Channels[i].Table.ShowState = sst.Selected;
                    }
                }
                logger.Storages.Evaluation.SaveChannels(assistant.Channels);
            }
            BuildTable();
        }

        /// <summary>
        /// The header is built first, so the shared column formats in Variables are current before
        /// the rows are bound. Each record is then wrapped in a MeasRecLink and shown in a
        /// single-column vertical list.
        /// </summary>
        private void BuildTable()
        {
            BuildTableHeader();

            MeasRecLinks = new Collection<MeasRecLink>();
            for (int i = 0; i < Current.MeasRecords.Count; i++)
            {
                MeasRecLinks.Add(new MeasRecLink(Current.MeasRecords[i]));
             }

            listviewTable.ItemsLayout = new GridItemsLayout(1, ItemsLayoutOrientation.Vertical);
            listviewTable.ItemsSource = MeasRecLinks; 
        }

        /// <summary>
        /// Builds two header texts using composite-format alignment: a one-line title row, and an
        /// extended text that adds minimum, maximum and mean rows. Only one of the two labels is
        /// visible at a time, depending on ShowInfoValues.
        /// </summary>
        private void BuildTableHeader()
        {
            Variables.TableFontFamily = labelColHeaderSimple.FontFamily;
            Variables.TableFontSize = labelColHeaderSimple.FontSize;
            // Table data is centred only on UWP.
            Variables.CenterTableData = Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.UWP;

            string title = Localization.Text(IDS.Datum, true, "") + "/" + Localization.Text(IDS.Zeit, true, "");
            // The current time's text serves only as a length sample for the time column, with
            // ".fff" appended when milliseconds are shown.
            string value = DateTime.Now.ToString();
            if (assistant.TimeWithMilliseconds) value += "." + DateTime.Now.ToString("fff");
            int len = Math.Max(title.Length, value.Length);
            if (assistant.ShowInfoValues)
            {
                value = Localization.Text(IDS.Minimalwert, true, "");
                len = Math.Max(len, value.Length);
                value = Localization.Text(IDS.Maximalwert, true, "");
                len = Math.Max(len, value.Length);
                value = Localization.Text(IDS.Mittelwert, true, "");
                len = Math.Max(len, value.Length);
            }
            // Two extra characters separate the columns. Example: a 10-character title and a
            // 19-character timestamp give len 21 and the format {0,-21}, which left-aligns the
            // text and pads it to 21 characters.
            len += 2;
            Variables.TimeColFormat = "{0,-" + len.ToString() + "}";

            string txt = " " + String.Format(Variables.TimeColFormat, title);

            // One format per channel, including channels hidden from the table, so ChColFormat[i]
            // always pairs with assistant.Channels[i].
            Variables.ChColFormat = new string[assistant.Channels.Count];
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                NORDELIX.DL.Evaluation.Channels.Channel ch = assistant.Channels[i];
                title = ch.NameAndUnit("");
                value = "000000.000";
                // Channel columns are at least as wide as the sample value 000000.000 (10
                // characters) plus 2. Example: a 14-character name and unit gives " {0,16}", which
                // right-aligns the value after a leading space.
                len = Math.Max(title.Length, value.Length) + 2;
                Variables.ChColFormat[i] = " {0," + len.ToString() + "}";
                if (ch.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard)) txt += String.Format(Variables.ChColFormat[i], title);
            }
            txt += " ";
            labelColHeaderSimple.Text = txt;
            // The simple header is shown only while info values are off; otherwise the extended
            // header below is shown.
            labelColHeaderSimple.IsVisible = !assistant.ShowInfoValues;

            // The extended text continues from the title line with one row each for the minimum,
            // maximum and mean of the table's channels. It uses the same column formats, so the
            // values line up under their titles.
            txt += Environment.NewLine;
            txt += " " + String.Format(Variables.TimeColFormat, Localization.Text(IDS.Minimalwert, true, ""));
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                NORDELIX.DL.Evaluation.Channels.Channel ch = assistant.Channels[i];
                if (ch.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard)) txt += String.Format(Variables.ChColFormat[i], ch.ValToText(ch.InfoValues.Minimum));
            }
            txt += " ";
            txt += Environment.NewLine;
            txt += " " + String.Format(Variables.TimeColFormat, Localization.Text(IDS.Maximalwert, true, ""));
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                NORDELIX.DL.Evaluation.Channels.Channel ch = assistant.Channels[i];
                if (ch.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard)) txt += String.Format(Variables.ChColFormat[i], ch.ValToText(ch.InfoValues.Maximum));
            }
            txt += " ";
            txt += Environment.NewLine;
            txt += " " + String.Format(Variables.TimeColFormat, Localization.Text(IDS.Mittelwert, true, ""));
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                NORDELIX.DL.Evaluation.Channels.Channel ch = assistant.Channels[i];
                if (ch.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard)) txt += String.Format(Variables.ChColFormat[i], ch.ValToText(ch.InfoValues.Medium));
            }
            txt += " ";
            labelColHeaderExtended.Text = txt;
            labelColHeaderExtended.IsVisible = assistant.ShowInfoValues;
        }
        #endregion Table

        #region Graph ----------------------------------------------------------

        private void BtnGraphPressed(object sender, EventArgs e)
        {
            UpdateLayout(ProgPageID.Graph);
        }

        /// <summary>
        /// Rebuilds the whole graph area from scratch. It creates eight new buttons, a new
        /// SKCanvasView with the paint handler, and a label grid that holds the axis labels above
        /// the canvas. The outer grid then places the buttons beside the chart in landscape or
        /// above it in portrait. Since the canvas is replaced, redraws must target the new
        /// Graphic.Canvas after this runs.
        /// </summary>
        private void BuildGraphGrid()
        {
            // Orientation is derived from the page size: wider than high means landscape.
            int orientation = Width > Height ? (int)LayoutOrientation.Landscape : (int)LayoutOrientation.Portrait;
            Current.Orientation = orientation;

            gridGraph.Children.Clear();
            gridGraph.RowDefinitions.Clear();
            gridGraph.ColumnDefinitions.Clear();
            gridGraph.RowSpacing = 0;
            gridGraph.ColumnSpacing = 0;

            Button btnSelLeft = new Button()
            {
                ImageSource = "Channels32.png",
                BackgroundColor = Color.Transparent
            };
            btnSelLeft.Clicked += BtnSelectLeftGraphPressed;

            Button btnSaveAsPdf = new Button()
            {
                ImageSource = "SaveFile32.png",
                BackgroundColor = Color.Transparent
            };
            btnSaveAsPdf.Clicked += BtnSaveAsPdfPressed;

            Button btnNormalize = new Button()
            {
                ImageSource = "Refresh32.png",
                BackgroundColor = Color.Transparent,
            };
            btnNormalize.Clicked += BtnNormalizePressed;

            Button btnMaximize = new Button()
            {
                ImageSource = "Normalize32.png",
                BackgroundColor = Color.Transparent,
            };
            btnMaximize.Clicked += BtnMaxRangePressed;

            Button btnGrid = new Button()
            {
                ImageSource = "Grid32.png",
                BackgroundColor = Color.Transparent
            };
            btnGrid.Clicked += BtnGridPressed;

            Button btnTimeMarks = new Button()
            {
                ImageSource = "TimeMark32.png",
                BackgroundColor = Color.Transparent
            };
            btnTimeMarks.Clicked += BtnTimeMarksPressed;

            Button btnFontInc = new Button()
            {
                ImageSource = "FontInc32.png",
                BackgroundColor = Color.Transparent
            };
            btnFontInc.Clicked += BtnFontIncPressed;

            Button btnFontDec = new Button()
            {
                ImageSource = "FontDec32.png",
                BackgroundColor = Color.Transparent
            };
            btnFontDec.Clicked += BtnFontDecPressed;

            // A fresh canvas is made on each rebuild; the previous one leaves the tree through
            // gridGraph.Children.Clear above.
            Graphic.Canvas = new SKCanvasView();
            Graphic.Canvas.PaintSurface += GraphicCanvasPaintSurface;
            Graphic.Canvas.HorizontalOptions = LayoutOptions.FillAndExpand;
            Graphic.Canvas.VerticalOptions = LayoutOptions.FillAndExpand;
            Graphic.Canvas.EnableTouchEvents = true;

            // Column 0 (52 units) and column 1 carry the axis labels. A label row is added only
            // for each channel that is set, then a star row takes the remaining height for the
            // canvas.
            Grid GraphGridLabel = new Grid()
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            GraphGridLabel.ColumnDefinitions.Add(new ColumnDefinition() { Width = 52 });
            GraphGridLabel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            int lblcnt = 0;
            if (Graphic.LeftChannel != null) lblcnt++;
            if (Graphic.RightChannel != null) lblcnt++;
            int y = 0;
            Label lblLeft, lblRight;
            if (Graphic.LeftChannel != null)
            {
                GraphGridLabel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                lblLeft = new Label()
                {
                    Text = Graphic.LeftChannel.NameAndUnit("")
                };
                GraphGridLabel.Children.Add(lblLeft, 1, y);
                y += 1; 
            }
            if (Graphic.RightChannel != null)
            {
                GraphGridLabel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                lblRight = new Label()
                {
                    Text = Graphic.RightChannel.NameAndUnit("")
                };
                GraphGridLabel.Children.Add(lblRight, 1, y);
                y += 1;
            }

            GraphGridLabel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            // The touch effect sits on the label grid that holds the canvas. Capture keeps move
            // events coming even after the finger leaves the element where it started.
            TouchEffect effect = new TouchEffect() { Capture = true };
            effect.TouchAction += OnTouchEffectAction;
            GraphGridLabel.Effects.Add(effect);

            // The canvas spans both columns from the first row below the labels to the last row;
            // with one label, y is 1 and the canvas fills row 1.
            GraphGridLabel.Children.Add(this.Graphic.Canvas, 0, 2, y, GraphGridLabel.RowDefinitions.Count);

            // Seven buttons always; the eighth, time marks, only for a test-evaluable session.
            int btncnt = 7;
            if (Current.TestEvaluable) btncnt += 1;
            int rows, columns;
            double size = 50;
            if (Current.Orientation == (int)LayoutOrientation.Landscape)
            {
                // Landscape stacks the buttons in columns on the right. Rows are how many 50-unit
                // buttons fit in the page height, and columns grow until all buttons fit. Example:
                // height 300 and 8 buttons give 6 rows and 2 columns; column 1 gets rows 0-5,
                // column 2 rows 0-1. Before the page has a height, 50*count+1 is used, which gives
                // one column.
                double weight = pageGraph.Height <= 0 ? size * btncnt + 1 : pageGraph.Height;
                columns = 1;
                rows = Math.Max(1, (int)Math.Floor(weight / size));
                while (rows * columns < btncnt) columns += 1;
                rows = Math.Min(rows, btncnt);
                rows = Math.Max(rows, 1);
                // Column 0 is the star column for the chart, the button columns follow at fixed
                // width, and a trailing star row takes the space under the buttons.
                gridGraph.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                for (int i = 0; i < columns; i++)
                {
                    gridGraph.ColumnDefinitions.Add(new ColumnDefinition() { Width = size });
                }
                for (int i = 0; i < rows; i++)
                {
                    gridGraph.RowDefinitions.Add(new RowDefinition() { Height = size });
                }
                gridGraph.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

                int x = 1;
                y = 0;
                int btnno = 0;
                for (int i = 0; i < btncnt; i++)
                {
                    // btnno picks the button independently of the loop counter. When the session
                    // is not test-evaluable, case 3 also bumps btnno, so the time-marks button (4)
                    // is skipped and the seven slots get buttons 0, 1, 2, 3, 5, 6 and 7.
                    switch (btnno)
                    {
                        case 0:
                            gridGraph.Children.Add(btnSelLeft, x, y);
                            break;
                        case 1:
                            gridGraph.Children.Add(btnMaximize, x, y);
                            break;
                        case 2:
                            gridGraph.Children.Add(btnNormalize, x, y);
                            break;
                        case 3:
                            gridGraph.Children.Add(btnGrid, x, y);
                            if (Current.TestEvaluable == false) btnno += 1;
                            break;
                        case 4:
                            gridGraph.Children.Add(btnTimeMarks, x, y);
                            break;
                        case 5:
                            gridGraph.Children.Add(btnFontInc, x, y);
                            break;
                        case 6:
                            gridGraph.Children.Add(btnFontDec, x, y);
                            break;
                        case 7:
                            gridGraph.Children.Add(btnSaveAsPdf, x, y);
                            break;
                        default:
                            break;
                    }
                    btnno += 1;
                    y += 1;
                    if (y >= rows)
                    {
                        x += 1;
                        y = 0;
                    }
                }
                // The chart sits in column 0 across all rows, left of the buttons.
                gridGraph.Children.Add(GraphGridLabel, 0, 1, 0, gridGraph.RowDefinitions.Count);
            }
            else
            {
                // Portrait lays the buttons out in rows on top. Columns are how many 50-unit
                // buttons fit across the width, and rows grow until all fit. Example: width 320
                // and 8 buttons give 6 columns and 2 rows, with the second row holding the last
                // two buttons. Column 0 stays a star column to the left of the buttons.
                double weight = pageGraph.Width <= 0 ? size * btncnt + 1 : pageGraph.Width;
                columns = (int)Math.Floor(weight / size);
                rows = 1;
                while (rows * columns < btncnt) rows += 1;
                columns = Math.Min(columns, btncnt);
                columns = Math.Max(columns, 1);
                gridGraph.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                for (int i = 0; i < columns; i++)
                {
                    gridGraph.ColumnDefinitions.Add(new ColumnDefinition() { Width = size });
                }
                for (int i = 0; i < rows; i++)
                {
                    gridGraph.RowDefinitions.Add(new RowDefinition() { Height = size });
                }
                gridGraph.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

                y = 0;
                int x = 1;
                int btnno = 0;
                for (int i = 0; i < btncnt; i++)
                {
                    switch (btnno)
                    {
                        case 0:
                            gridGraph.Children.Add(btnSelLeft, x, y);
                            break;
                        case 1:
                            gridGraph.Children.Add(btnMaximize, x, y);
                            break;
                        case 2:
                            gridGraph.Children.Add(btnNormalize, x, y);
                            break;
                        case 3:
                            gridGraph.Children.Add(btnGrid, x, y);
                            if (Current.TestEvaluable == false) btnno += 1;
                            break;
                        case 4:
                            gridGraph.Children.Add(btnTimeMarks, x, y);
                            break;
                        case 5:
                            gridGraph.Children.Add(btnFontInc, x, y);
                            break;
                        case 6:
                            gridGraph.Children.Add(btnFontDec, x, y);
                            break;
                        case 7:
                            gridGraph.Children.Add(btnSaveAsPdf, x, y);
                            break;
                        default:
                            break;
                    }
                    btnno += 1;
                    x += 1;
                    if (x > columns)
                    {
                        y += 1;
                        x = 1;
                    }
                }
                // The chart fills the last, star-sized row across every column, below the button
                // rows.
                gridGraph.Children.Add(GraphGridLabel, 0, gridGraph.ColumnDefinitions.Count, gridGraph.RowDefinitions.Count - 1, gridGraph.RowDefinitions.Count);
            }
        }

        /// <summary>
        /// Converts each touch point from view units to canvas pixels and passes it to
        /// Graphic.Touch, which works out move or zoom from the tracked points. Example: a view 300
        /// units wide backed by a 900-pixel canvas maps X=100 to 300. Only moves that resolve to
        /// Move or Zoom change the view, and any exception is swallowed.
        /// </summary>
        void OnTouchEffectAction(object sender, TouchActionEventArgs args)
        {
            try
            {
                Point pixel = args.Location;
                SKPoint point = new SKPoint((float)(Graphic.Canvas.CanvasSize.Width * pixel.X / Graphic.Canvas.Width),
                                            (float)(Graphic.Canvas.CanvasSize.Height * pixel.Y / Graphic.Canvas.Height));

                switch (args.Type)
                {
                    // A press resets the touch mode and starts tracking this pointer id.
                    case TouchActionType.Pressed:
                        Graphic.Touch.InitMode(SKTouchDeviceType.Touch, SKMouseButton.Unknown);
                        Graphic.Touch.Add(args.Id, point);
                        break;
                    case TouchActionType.Moved:
                        Graphic.Touch.Update(args.Id, point, false);
                        switch (Graphic.Touch.Mode)
                        {
                            case TouchMode.Move:
                                Graphic.ApplyMove();
                                Graphic.Canvas.InvalidateSurface();
                                break;
                            case TouchMode.Zoom:
                                Graphic.ApplyZoom();
                                Graphic.Canvas.InvalidateSurface();
                                break;
                        }
                        break;
                    // Every ending state stops tracking the pointer and repaints, so the chart is
                    // drawn once more when the gesture finishes.
                    case TouchActionType.Released:
                    case TouchActionType.Exited:
                    case TouchActionType.Cancelled:
                        Graphic.Touch.Remove(args.Id);
                        Graphic.Canvas.InvalidateSurface();
                        break;
                }
            }
            catch { }
        }

        /// <summary>
        /// Time marks are passed only when they are switched on, the session is test-evaluable and
        /// a protocol exists; otherwise null is passed in their place.
        /// </summary>
        private void GraphicCanvasPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            List<TestTimeMark> timemarks = !assistant.ShowTimeMarks || !Current.TestEvaluable || Current.Protocol == null ? null : Current.Protocol.Zeitmarken;
            Graphic.PaintSurface(canvas, Current.MeasRecords, timemarks);
        }

        private void BtnSelectLeftGraphPressed(object sender, EventArgs e)
        {
            SelectGraph(DisplayYAxis.Left);
        }

        private void BtnSelectRightGraphPressed(object sender, EventArgs e)
        {
            SelectGraph(DisplayYAxis.Right);
        }

        /// <summary>
        /// Opens a single-select channel list for the given axis. Only the first visible channel
        /// already drawn on that axis is preselected, because selcnt counts drawn channels, so at
        /// most one entry starts selected.
        /// </summary>
        private void SelectGraph(DisplayYAxis axis)
        {
            selectGraphAxis = axis;

            selectGraph = new SelectChannelArgs()
            {
                Title = Localization.Text(IDS.Kanal, true, ""),
                OnClosed = SelectGraphPageClosed,
                MultiSelect = false
            };

            int selcnt = 0;

            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                Channel channel = assistant.Channels[i];
                if (channel.IsVisibleForUser(NORDELIX.DL.Evaluation.Mode.Standard))
                {
                    SelectChannelData st = new SelectChannelData();
                    st.Number = channel.ID.Number;
                    st.Title = channel.ID.Number.ToString() + ": " + channel.NameAndUnit("");
                    st.Selected = selcnt == 0 && channel.DrawAt(axis, NORDELIX.DL.Evaluation.Mode.Standard);
                    selectGraph.Channels.Add(st);
                    if (channel.DrawAt(axis, NORDELIX.DL.Evaluation.Mode.Standard)) selcnt += 1;
                }
            }

            if (mctrl.Pages.Current != ProgPageID.SelectChannels)
            {
                mctrl.Pages.Current = ProgPageID.SelectChannels;
                SelectChannelPage page = new SelectChannelPage(selectGraph);
                Navigation.PushModalAsync(page, true);
            }
        }

        void SelectGraphPageClosed(object sender, PageClosedEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.Result == ProgPageResult.OK && selectGraph != null)
            {
                if (MainThread.IsMainThread)
                {
                    UpdateSelectedGraph(selectGraph, selectGraphAxis);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UpdateSelectedGraph(selectGraph, selectGraphAxis);
                    });
                }
            }
        }

        /// <summary>
        /// Applies the single-select result. Only the first selected entry in list order gets show
        /// and draw turned on for the axis; every other listed channel is turned off. Example: if
        /// entries 2 and 5 both came back selected, channel 2 is drawn and channel 5 is cleared.
        /// </summary>
        private void UpdateSelectedGraph(SelectChannelArgs selected, DisplayYAxis axis)
        {
            int selcnt = 0;
            foreach (SelectChannelData sst in selected.Channels)
            {
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    if (assistant.Channels[i].ID.Number == sst.Number)
                    {
                        bool st = selcnt == 0 && sst.Selected;
                        assistant.Channels[i].SetShowAndDrawState(axis, st, st);
                    }
                }
                if (sst.Selected) selcnt += 1;
            }

            UpdateSelectedAxis(axis);
        }

        /// <summary>
        /// Compares the session's selected channel for the axis with the chart's channel. If both
        /// have the same ID, nothing happens. Otherwise, including when either side is null, the
        /// chart takes the new channel and its value range is reset to the device display range, or
        /// 0..0. The grid is rebuilt, since the label rows depend on the channels, and then the new
        /// canvas is invalidated.
        /// </summary>
        private void UpdateSelectedAxis(DisplayYAxis axis)
        {
            NORDELIX.DL.Evaluation.Channels.Channel ch = Current.SelectedChannel(axis);

            bool changed = true;
            switch (axis)
            {
                case DisplayYAxis.Left:
                    if (Graphic.LeftChannel == null || ch == null)
                    {
                        Graphic.LeftChannel = ch;
                    }
                    else if (Graphic.LeftChannel.ID.Equals(ch.ID))
                    {
                        changed = false;
                    }
                    else
                    {
                        Graphic.LeftChannel = ch;
                    }
                    if (changed)
                    {
                        if(Graphic.LeftChannel == null)
                        {
                            Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, 0, 0);
                        }
                        else
                        {
                            Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, Graphic.LeftChannel.Device.DisplayRange.Start, Graphic.LeftChannel.Device.DisplayRange.End);
                        }
                        BuildGraphGrid();
                        Graphic.Canvas.InvalidateSurface();
                    }
                    break;

                case DisplayYAxis.Right:
                    if (Graphic.RightChannel == null || ch == null)
                    {
                        Graphic.RightChannel = ch;
                    }
                    else if (Graphic.RightChannel.ID.Equals(ch.ID))
                    {
                        changed = false;
                    }
                    else
                    {
                        Graphic.RightChannel = ch;
                    }
                    if (changed)
                    {
                        if (Graphic.RightChannel == null)
                        {
                            Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, 0, 0);
                        }
                        else
                        {
                            Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, Graphic.RightChannel.Device.DisplayRange.Start, Graphic.RightChannel.Device.DisplayRange.End);
                        }
                        BuildGraphGrid();
                        Graphic.Canvas.InvalidateSurface();
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects one channel for the left axis by picker index. Only that channel gets show and
        /// draw state and all others are cleared; an index outside the channel list clears every
        /// channel and leaves the left axis empty.
        /// </summary>
        private void PickerChannel_SelectedIndexChanged(object sender, EventArgs e)
        {
            int ix = ((Picker)sender).SelectedIndex;
            Channel selected = ix >= 0 && ix < assistant.Channels.Count ? assistant.Channels[ix] : null;
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                bool state = selected != null && assistant.Channels[i].ID.Number == selected.ID.Number;
                assistant.Channels[i].SetShowAndDrawState(NORDELIX.DL.Evaluation.DisplayYAxis.Left, state, state);
            }
            UpdateSelectedAxis(NORDELIX.DL.Evaluation.DisplayYAxis.Left);
        }

        /// <summary>
        /// Reports whether the chart's time range or either axis's value range differs from the
        /// snapshot, so callers repaint only on a real change.
        /// </summary>
        private bool AreaChanged(NORDELIX.DL.Evaluation.DisplayRanges prevarea)
        {
            bool  changed = Graphic.DisplayRanges.From != prevarea.From || Graphic.DisplayRanges.Until != prevarea.Until;

            NORDELIX.DL.Evaluation.DisplayValueRange prevarealeft = prevarea.ValueRanges[NORDELIX.DL.Evaluation.DisplayYAxis.Left];
            NORDELIX.DL.Evaluation.DisplayValueRange arealeft = Graphic.DisplayRanges.ValueRanges[NORDELIX.DL.Evaluation.DisplayYAxis.Left];
            changed |= !Equals(prevarealeft.Start, arealeft.Start) || !Equals(prevarealeft.End, arealeft.End);

            NORDELIX.DL.Evaluation.DisplayValueRange prevarearight = prevarea.ValueRanges[NORDELIX.DL.Evaluation.DisplayYAxis.Right];
            NORDELIX.DL.Evaluation.DisplayValueRange arearight = Graphic.DisplayRanges.ValueRanges[NORDELIX.DL.Evaluation.DisplayYAxis.Right];
            return (changed || !Equals(prevarearight.Start, arearight.Start) || !Equals(prevarearight.End, arearight.End));
        }

        /// <summary>
        /// Resets to the full chapter time range and each axis to its channel's device display
        /// range, or 0..0 without a channel. The copy of the ranges taken beforehand lets
        /// AreaChanged skip the repaint when nothing moved.
        /// </summary>
        private void BtnMaxRangePressed(object sender, EventArgs e)
        {
            NORDELIX.DL.Evaluation.DisplayRanges prevrange = new NORDELIX.DL.Evaluation.DisplayRanges(Graphic.DisplayRanges);

            Graphic.DisplayRanges.From = Current.Chapter.From;
            Graphic.DisplayRanges.Until = Current.Chapter.Until;

            if (Graphic.LeftChannel == null)
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, 0, 0);
            }
            else
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, Graphic.LeftChannel.Device.DisplayRange.Start, Graphic.LeftChannel.Device.DisplayRange.End);
            }

            if (Graphic.RightChannel == null)
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, 0, 0);
            }
            else
            {
                Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, Graphic.RightChannel.Device.DisplayRange.Start, Graphic.RightChannel.Device.DisplayRange.End);
            }

            if (AreaChanged(prevrange)) Graphic.Canvas.InvalidateSurface();
        }

        /// <summary>
        /// Fits the value axes to the data. It scans the records between the chapter bounds and
        /// tracks, per axis, the minimum and maximum of the adjusted values, then sets those as the
        /// axis range. Example: left values 3.2, 5.1 and 4.0 give 3.2..5.1. The time range is left
        /// as it is.
        /// </summary>
        private void BtnNormalizePressed(object sender, EventArgs e)
        {
            NORDELIX.DL.Evaluation.DisplayRanges prevrange = new NORDELIX.DL.Evaluation.DisplayRanges(Graphic.DisplayRanges);

            int first = Current.MeasRecords.FirstIndexFrom(Current.Chapter.From);
            int last = Current.MeasRecords.LastIndexUntil(Current.Chapter.Until);
            if (first >= 0 || last >= 0)
            {
                int[] idx = new int[2];
                NORDELIX.DL.Evaluation.Channels.Channel[] chs = new NORDELIX.DL.Evaluation.Channels.Channel[2];
                // Index -1 marks an axis without a channel, and such an axis is skipped in the
                // scan.
                idx[0] = Graphic.LeftChannel == null ? -1 : Graphic.LeftChannel.MeasRecIndex;
                chs[0] = Graphic.LeftChannel;
                idx[1] = Graphic.RightChannel == null ? -1 : Graphic.RightChannel.MeasRecIndex;
                chs[1] = Graphic.RightChannel;

                double[] minval = new double[2] { Double.NaN, Double.NaN };
                double[] maxval = new double[2] { Double.NaN, Double.NaN };
                // A first bound of -1 becomes 0, and the last index is capped at the final record,
                // so the loop stays inside the record list.
                first = Math.Max(first, 0);
                last = Math.Min(last, Current.MeasRecords.Count - 1);
                for (int r = first; r <= last; r++)
                {
                    MeasRecord mr = Current.MeasRecords[r];
                    for (int i = 0; i < 2; i++)
                    {
                        // A value that cannot be read or adjusted is skipped without ending the
                        // scan.
                        try
                        {
                            if (idx[i] >= 0)
                            {
                                double val = chs[i].AdjustValue(mr.GetVal(idx[i]));
                                minval[i] = Double.IsNaN(minval[i]) ? val : Math.Min(val, minval[i]);
                                maxval[i] = Double.IsNaN(maxval[i]) ? val : Math.Max(val, maxval[i]);
                            }
                        }
                        catch { }
                    }
                }

                if (Graphic.LeftChannel != null)
                {
                    // NaN means no value was seen; an axis with no usable values falls back to its
                    // device display range.
                    if (Double.IsNaN(minval[0])) minval[0] = Graphic.LeftChannel.Device.DisplayRange.Start;
                    if (Double.IsNaN(maxval[0])) maxval[0] = Graphic.LeftChannel.Device.DisplayRange.End;
                    Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, minval[0], maxval[0]);
                }

                if (Graphic.RightChannel != null)
                {
                    if (Double.IsNaN(minval[1])) minval[1] = Graphic.RightChannel.Device.DisplayRange.Start;
                    if (Double.IsNaN(maxval[1])) maxval[1] = Graphic.RightChannel.Device.DisplayRange.End;
                    Graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Right, minval[1], maxval[1]);
                }
            }

            if (AreaChanged(prevrange)) Graphic.Canvas.InvalidateSurface();
        }

        /// <summary>
        /// The grid flag lives in the assistant, so it is saved with the parameters when the page
        /// is left; the chart's copy is updated to match before the repaint.
        /// </summary>
        private void BtnGridPressed(object sender, EventArgs e)
        {
            assistant.ShowGrid = ! assistant.ShowGrid;
            Graphic.ShowGrid = assistant.ShowGrid;
            Graphic.Canvas.InvalidateSurface();
        }

        private void BtnFontIncPressed(object sender, EventArgs e)
        {
            ChangeGraphicTextSize(1);
        }

        private void BtnFontDecPressed(object sender, EventArgs e)
        {
            ChangeGraphicTextSize(-1);
        }

        /// <summary>
        /// Steps the shared font-size setting by one and clamps it at a minimum of 8, with no upper
        /// limit. Example: 8 minus 1 gives 7, which clamps back to 8; the size is then unchanged
        /// and no repaint happens.
        /// </summary>
        private void ChangeGraphicTextSize(int direction)
        {
            int size = mctrl.Settings.GraphicFontSize + direction;
            if (size < 8) size = 8;
            if (mctrl.Settings.GraphicFontSize != size)
            {
                mctrl.Settings.GraphicFontSize = size;
                Graphic.TextSize = size;
                Graphic.Canvas.InvalidateSurface();
            }
        }

        private void BtnSaveAsPdfPressed(object sender, EventArgs e)
        {
            ShowPrintOptionPage(pageid);
        }

        /// <summary>
        /// Passed to the protocol page as its export handler, so after export Pages.Current returns
        /// to the protocol page's id.
        /// </summary>
        private void BtnProtocolSaveAsPdfPressed(object sender, EventArgs e)
        {
            ShowPrintOptionPage(ProgPageID.DORREVAN);
        }

        /// <summary>
        /// Starts the export chain. It remembers which page id to restore and opens the print
        /// options, which receive the protocol only for a test-evaluable session. Nothing opens
        /// while the save page is current.
        /// </summary>
        private void ShowPrintOptionPage(ProgPageID callerpageid)
        {
            if (mctrl.Pages.Current != ProgPageID.SavePdf)
            {
                pdfcallerpageid = callerpageid;
                mctrl.Pages.Current = ProgPageID.PrintOptions;
                PrintOptionsPage page = new PrintOptionsPage(Current.TestEvaluable ? Current.Protocol : null, PrintOptionsPageClosed);
                Navigation.PushModalAsync(page, true);
            }
        }

        /// <summary>
        /// Closes the options page; on OK the save-or-mail choice follows.
        /// </summary>
        void PrintOptionsPageClosed(object sender, PageClosedEventArgs e)
        {
            Navigation.PopModalAsync(true);
            mctrl.Pages.Current = pdfcallerpageid;
            if (e.Result == ProgPageResult.OK)
            {
                SelectExportDestination();
            }
        }

        /// <summary>
        /// Handles a list selection whose item Data is 0 for saving to a file or 1 for mail. Both
        /// go through the storage write permission check with the matching follow-up, and any
        /// exception is swallowed.
        /// </summary>
        private void ExportDestinationSelected(object sender, SelectedItemChangedEventArgs e)
        {
            Navigation.PopModalAsync(true);
            mctrl.Pages.Current = pdfcallerpageid;
            if (e.SelectedItemIndex >= 0 && e.SelectedItem != null)
            {
                try
                {
                    int sel = (int)((SelectionItemData)e.SelectedItem).Data;
                    LoadFileEventArgs loadargs;
                    switch (sel)
                    {
                        case 0:
                            loadargs = new LoadFileEventArgs(LoadFileMode.PDF);
                            loadargs.AllowedTypes.Add(".pdf");
                            mctrl.CheckAndRequestStorageWritePermission(loadargs, ShowSavePdfPickerPage);
                            break;

                        case 1:
                            loadargs = new LoadFileEventArgs(LoadFileMode.Mail);
                            mctrl.CheckAndRequestStorageWritePermission(loadargs, SavePdfEMailAttachment);
                            break;
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Shows an action sheet and compares the returned text with the localized save and send
        /// labels; cancel or any other result does nothing. Each branch requests storage write
        /// permission and then continues in ShowSavePdfPickerPage for a file or
        /// SavePdfEMailAttachment for mail.
        /// </summary>
        private async Task SelectExportDestination()
        {
            string selectcmd = await DisplayActionSheet(Localization.Text(IDS.Exportieren, true, ""),
                                                  Localization.Text(IDS.Abbrechen, true, ""), null, new String[] {
                                                  Localization.Text(IDS.Speichern, true, ""),
                                                  Localization.Text(IDS.Versenden, true, "")});
            if (selectcmd == Localization.Text(IDS.Speichern, true, ""))
            {
                try
                {
                    LoadFileEventArgs loadargs = new LoadFileEventArgs(LoadFileMode.PDF);
                    loadargs.AllowedTypes.Add(".pdf");
                    mctrl.CheckAndRequestStorageWritePermission(loadargs, ShowSavePdfPickerPage);
                }
                catch { }
            }
            else if (selectcmd == Localization.Text(IDS.Versenden, true, ""))
            {
                try
                {
                    LoadFileEventArgs loadargs = new LoadFileEventArgs(LoadFileMode.Mail);
                    mctrl.CheckAndRequestStorageWritePermission(loadargs, SavePdfEMailAttachment);
                }
                catch { }
            }
        }

        /// <summary>
        /// Joins the serial number and the chapter start formatted as yyyyMMdd_HHmm. When the
        /// export would print a single chart of the left channel, " - &lt;number&gt; &lt;name&gt;"
        /// is added, then ".pdf", and ValidateFileName gets the result. Example: channel 3 named
        /// Temp yields "&lt;serial&gt; &lt;stamp&gt; - 3 Temp.pdf". In test mode the single chart
        /// counts only when the protocol is not printed and the protocol data mode is Graphic.
        /// </summary>
        private string PdfFileNameSuggestion()
        {
            string name = logger.SerialNumber;
            name += " " + Current.Chapter.From.ToString("yyyyMMdd_HHmm");
            
            bool protocolmode = Current.TestEvaluable && mctrl.Settings.PrintProtocol;
            bool usegraphic = Current.TestEvaluable ?
                !protocolmode && mctrl.Settings.PrintProtocolMeasDataMode == PrintMeasDataMode.Graphic :
                mctrl.Settings.PrintMeasDataMode == PrintMeasDataMode.Graphic;
            if (usegraphic && Graphic.LeftChannel != null)
            {
                name += " - " + Graphic.LeftChannel.ID.Number.ToString() + " " + Graphic.LeftChannel.Name;
            }
            name += ".pdf";

            return NORDELIX.Sys.Core.ValidateFileName(name, "pdf");
        }

        /// <summary>
        /// Permission callback for saving. With access granted, it opens a .pdf file picker with
        /// the suggested name, unless the save page is already current. On refusal, the caller's
        /// page id is restored and a localized alert is shown.
        /// </summary>
        void ShowSavePdfPickerPage(object sender, LoadFileEventArgs e)
        {
            if (e.AccessGranted)
            {
                if (mctrl.Pages.Current != ProgPageID.SavePdf)
                {
                    mctrl.Pages.Current = ProgPageID.SavePdf;
                    FilePickerPage page = new FilePickerPage(ProgPageID.SavePdf, SavePdfPageClosed) { FileTypes = new List<string>() { ".pdf" }, FileName = PdfFileNameSuggestion() };
                    Navigation.PushModalAsync(page, true);
                }
            }
            else
            {
                mctrl.Pages.Current = pdfcallerpageid;
                DisplayAlert(Localization.Text(IDS.Speichern, true, ""), Localization.Text(IDS.SpeicherzugriffVerweigert, true, ""), Localization.Text(IDS.Ok, true, ""));
            }
        }

        /// <summary>
        /// The picker is popped and awaited before writing, so the PDF work starts once the modal
        /// is gone. On OK the file at e.Text is written, in protocol mode whenever the session is
        /// test-evaluable. After success it is opened with the system viewer only if it exists and
        /// the setting asks for it; errors from opening are ignored.
        /// </summary>
        async void SavePdfPageClosed(object sender, PageClosedEventArgs e)
        {
            await Navigation.PopModalAsync(true);
            mctrl.Pages.Current = pdfcallerpageid;
            if (e.Result == ProgPageResult.OK)
            {
                bool protocolmode = Current.TestEvaluable;
                if (SaveAsPdf(e.Text, protocolmode))
                {
                    try 
                    {
                        if(File.Exists(e.Text) && mctrl.Settings.PrintOpenFileAfterSaving)
                        {
                            string file = e.Text;
                            await Launcher.OpenAsync(new OpenFileRequest() { File = new ReadOnlyFile(file, "application/pdf") });
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Mail path: writes the PDF under the suggested name into the temp directory, then passes
        /// it to SendPdfEMail. Nothing is sent when SaveAsPdf returns false, and that method has
        /// already shown the error.
        /// </summary>
        void SavePdfEMailAttachment(object sender, LoadFileEventArgs e)
        {
            mctrl.Pages.Current = pdfcallerpageid;
            if (e.AccessGranted)
            {
                string fname = mctrl.SubControl.GetTempPath();
                fname = Path.Combine(fname, PdfFileNameSuggestion());
                bool protocolmode = Current.TestEvaluable;
                if (SaveAsPdf(fname, protocolmode))
                {
                    SendPdfEMail(fname);
                }
            }
            else
            {
                DisplayAlert(Localization.Text(IDS.Speichern, true, ""), Localization.Text(IDS.SpeicherzugriffVerweigert, true, ""), Localization.Text(IDS.Ok, true, ""));
            }
        }


        /// <summary>
        /// The body holds the device name, the test norm's title when a protocol is printed, and
        /// the chapter's time span. The subject is the serial number plus the localized evaluation
        /// text, and sending is started on the main thread.
        /// </summary>
        void SendPdfEMail(string path)
        {
            string body = logger.DevName;
            if (Current.TestEvaluable && mctrl.Settings.PrintProtocol && Current.Protocol != null)
            {
                Norminfo info = DORREVAN.Core.Norminfo(Current.Protocol.Testnorm);
                body += Environment.NewLine;
                body += info.Titel;
            }
            body += Environment.NewLine;
            body += Current.Chapter.From.ToString("") + " - ";
            body += Current.Chapter.Until.ToString("");
            EMail.EMail eMail = new EMail.EMail()
            {
                Subject = logger.SerialNumber + " " + Localization.Text(IDS.Auswertung, true, ""),
                Attachment = path,
                Body = body
            };

            if (MainThread.IsMainThread)
            {
                DoSendEMailAsync(eMail);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    DoSendEMailAsync(eMail);
                });
            }
        }

        /// <summary>
        /// Wrapper that lets the main-thread dispatch start the asynchronous send without waiting
        /// for it.
        /// </summary>
        async void DoSendEMailAsync(EMail.EMail eMail)
        {
            await eMail.Send();
        }

        /// <summary>
        /// Writes the export file in up to four sections, in this order: test protocol page, a
        /// single chart of the on-screen left channel, per-channel charts, and the measurement
        /// table. Which sections appear depends on the protocol flag and the print data mode. The
        /// mode is read from the protocol settings in protocol mode and from the general settings
        /// otherwise. The method returns true only when closing the file succeeds.
        /// </summary>
        private bool SaveAsPdf(string path, bool protocolmode)
        {
            bool printprotocol = protocolmode && mctrl.Settings.PrintProtocol;
            PrintMeasDataMode mode = protocolmode ? mctrl.Settings.PrintProtocolMeasDataMode : mctrl.Settings.PrintMeasDataMode;
            // Graphic and Graphics differ: Graphic is one page with the current chart, while
            // Graphics (alone or with the table) gives one chart per table channel, several to a
            // page.
            bool tablemode = mode == PrintMeasDataMode.Table || mode == PrintMeasDataMode.GraphicsAndTable;
            bool graphicmode = mode == PrintMeasDataMode.Graphic;
            bool graphicsmode = mode == PrintMeasDataMode.Graphics || mode == PrintMeasDataMode.GraphicsAndTable;
            Orientation graphicsorient = mctrl.Settings.PrintGraphicOrientation;
            // At least one chart per page, reduced below to the number of table channels. Example:
            // two shown channels with four per page give two charts per page.
            int graphicspp = Math.Max(1,mctrl.Settings.PrintGraphicPerPage);
            // The min/max zoom applies only to the per-channel charts.
            bool graphicsadjust = graphicsmode && mctrl.Settings.PrintGraphicMinMaxZoom;
            float tablefontsize = mctrl.Settings.PrintTableFontSize;
            Orientation tableorient = mctrl.Settings.PrintTableOrientation;
            bool tablegrid = mctrl.Settings.PrintTableGrid;

            SKBitmap logo = null;
            // The logo is used only in logo mode 1 with a path set. Its size settings are divided
            // by ten, so 250 becomes 25.0. Any failure while opening or decoding leaves logo null,
            // and the header then gets a null Logo.
            if (mctrl.Settings.PrintLogoMode == 1 && !string.IsNullOrWhiteSpace(mctrl.Settings.PrintLogoPath))
            {
                Current.PdfHeader.LogoWidth = mctrl.Settings.PrintLogoWidth / 10d;
                Current.PdfHeader.LogoHeight = mctrl.Settings.PrintLogoHeight / 10d;
                Current.PdfHeader.LogoRatio = mctrl.Settings.PrintLogoRatioMode;
                try
                {
                    Stream pic = mctrl.SubControl.OpenPictureStream(mctrl.ValidateLogoPath());
                    if (pic != null)
                    {
                        logo = SKBitmap.Decode(pic);
                    }
                }
                catch
                { }
            }
            Current.PdfHeader.Logo = logo;

            // Counts the channels shown in the table; the count limits charts per page and turns
            // the per-channel charts off when it is zero.
            int numchannelsshown = 0;
            Channel channel;
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                channel = assistant.Channels[i];
                if (channel.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard)) numchannelsshown += 1;
            }
            graphicspp = Math.Min(numchannelsshown, graphicspp);
            graphicsmode = graphicsmode && numchannelsshown > 0;

            MeasRecords measrecs = Current.MeasRecords;
            // With a mean interval, the table and the per-channel charts, which share measrecs,
            // are fed from storage at that interval over the chapter's time range. The single
            // chart still uses Current.MeasRecords.
            if (tablemode && mctrl.Settings.PrintMeanInterval > 0)
            {
                MeasDataStorage datastore = logger.Storages.Data.MeasData;
                MeasDataSelectionOptions options = new MeasDataSelectionOptions(assistant.Channels.Count) { TimeRange = Current.Chapter.TimeRange, Interval = mctrl.Settings.PrintMeanInterval };
                measrecs = datastore.GetMeasValues(options);
            }

            // Each channel's range for the per-channel charts starts at its device display range.
            // With min/max zoom, table channels are narrowed to the smallest and largest adjusted
            // values found; values 12.5, 18.0 and 15.2 give 12.5..18.0. A channel with no readable
            // values keeps the device range.
            MeasRange[] displayrange = new MeasRange[assistant.Channels.Count];
            for (int i = 0; i < assistant.Channels.Count; i++)
            {
                channel = assistant.Channels[i];
                displayrange[i] = channel.Device.DisplayRange;
                if (channel.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard) & graphicsadjust)
                {
                    double start = Double.NaN;
                    double end = Double.NaN;
                    for (int j = 0; j < measrecs.Count; j++)
                    {
                        MeasRecord mr = measrecs[j];
                        try
                        {
                            double val = channel.AdjustValue(mr.GetVal(channel.MeasRecIndex));
                            start = Double.IsNaN(start) ? val : Math.Min(val, start);
                            end = Double.IsNaN(end) ? val : Math.Max(val, end);
                        }
                        catch { }
                    }
                    if (!Double.IsNaN(start)) displayrange[i].Start = start;
                    if (!Double.IsNaN(end)) displayrange[i].End = end;
                }
            }

            // Same time-mark rule as on screen: switched on, test-evaluable and with a protocol,
            // otherwise null.
            List<TestTimeMark> timemarks = !assistant.ShowTimeMarks || !Current.TestEvaluable || Current.Protocol == null ? null : Current.Protocol.Zeitmarken;

            PdfFile pdf = mctrl.SubControl.CreatePdfFile(path);
            // Every section below checks opened. When the file cannot be opened no pages are
            // written, but Close still runs at the end and decides the return value.
            bool opened = pdf.Open();
            pdf.InitTextOutput(tablefontsize, false);
            pdf.TextOffsetX = 0;
            PrintArea printarea = new PrintArea();
            PrintArea drawarea = new PrintArea();
            List<LegendInfo> legend = new List<LegendInfo>();

            // The protocol page is always portrait; the test rating is refreshed first only when
            // the result is to be shown.
            if (opened && printprotocol)
            {
                DORREVAN.Print.Options options = new DORREVAN.Print.Options();
                options.ShowResult = mctrl.Settings.PrintTestResult;
                if (Current.Protocol != null && options.ShowResult) Current.Protocol.AktualisiereBewertung();
                pdf.BeginPage(Orientation.Portrait);
                pdf.InitTextOutput(tablefontsize, false);
                pdf.PaintHeader(Current.PdfHeader);
                if (Current.Protocol != null) Current.Protocol.PrintProtocol(pdf, options);
                pdf.EndPage();
            }

            if (opened && graphicmode)
            {
                // For the single chart, automatic orientation follows the screen's shape.
                if (graphicsorient == Orientation.Automatic) graphicsorient = Width > Height ? Orientation.Landscape : Orientation.Portrait;
                pdf.BeginPage(graphicsorient);
                pdf.PaintHeader(Current.PdfHeader);

                // Legends are stacked from the top of the area left under the header: first the
                // time-mark legend, titles only, then the left channel's legend. Each one shrinks
                // drawarea by its returned height, and the chart is painted in what remains.
                drawarea = pdf.RemainingArea;

                if(timemarks != null)
                {
                    legend.Clear();
                    for (int i = 0; i < timemarks.Count; i++)
                    {
                        if (timemarks[i].Print)
                        {
                            legend.Add(new LegendInfo()
                            {
                                Title = timemarks[i].Number.ToString() + " - " + Current.Protocol.Zeitmarkentitel(i)
                            });
                        }
                    }
                    if (legend.Count > 0)
                    {
                        float legendheight = Graphic.PaintLegend(pdf.Canvas, legend, drawarea, tablefontsize, false);
                        drawarea = new PrintArea(drawarea.Left, drawarea.Top + legendheight, drawarea.Right, drawarea.Bottom);
                    }
                }

                legend.Clear();
                if(Graphic.LeftChannel != null)
                {
                    legend.Add(new LegendInfo()
                    {
                        Title = Graphic.LeftChannel.NameAndUnit(""),
                        Color = Color.Red.ToSKColor(),
                        Axis = DisplayYAxis.Left
                    });
                }
                if(legend.Count > 0)
                {
                    float legendheight = Graphic.PaintLegend(pdf.Canvas, legend, drawarea, tablefontsize, true);
                    drawarea = new PrintArea(drawarea.Left, drawarea.Top + legendheight, drawarea.Right, drawarea.Bottom);
                }

                // Uses the on-screen chart object with its current zoom, channels and text size,
                // so the page matches what is displayed.
                Graphic.PaintGraphic(pdf.Canvas, drawarea, Graphic.TextSize, Current.MeasRecords, timemarks);
                pdf.EndPage();
            }

            if (opened && graphicsmode)
            {
                // Automatic orientation here is portrait for 2 or 3 charts a page, which are
                // stacked, and landscape otherwise.
                if (graphicsorient == Orientation.Automatic) graphicsorient = graphicspp == 2 || graphicspp == 3 ? Orientation.Portrait : Orientation.Landscape;
                // A separate chart object, so printing leaves the on-screen zoom and channel
                // alone. Its time range covers the first to the last record, or the chapter when
                // there are no records.
                Graphic graphic = new Graphic()
                {
                    TimeWithMilliseconds = assistant.TimeWithMilliseconds,
                    ShowGrid = mctrl.Settings.PrintGraphicGrid,
                    ShowTimeMarks = Current.TestEvaluable && Graphic.ShowTimeMarks,
                    TextSize = mctrl.Settings.GraphicFontSize
                };
                if (measrecs.Count > 0)
                {
                    graphic.DisplayRanges.From = measrecs[0].Time;
                    graphic.DisplayRanges.Until = measrecs[measrecs.Count - 1].Time;
                }
                else
                {
                    graphic.DisplayRanges.From = Current.Chapter.From;
                    graphic.DisplayRanges.Until = Current.Chapter.Until;
                }

                // chcnt is the chart's slot on the current page. pagecnt only picks the colour and
                // cycles 0-3 across all charts.
                int pagecnt = 0;
                int chcnt = 0;
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    channel = assistant.Channels[i];
                    if (channel.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard))
                    {
                        // The first slot of a page starts the page, paints the header and puts the
                        // time-mark legend across the top.
                        if (chcnt == 0)
                        {
                            pdf.BeginPage(graphicsorient);
                            pdf.PaintHeader(Current.PdfHeader);
                            printarea = pdf.RemainingArea;

                            if (timemarks != null)
                            {
                                legend.Clear();
                                for (int l = 0; l < timemarks.Count; l++)
                                {
                                    if (timemarks[l].Print)
                                    {
                                        legend.Add(new LegendInfo()
                                        {
                                            Title = timemarks[l].Number.ToString() + " - " + Current.Protocol.Zeitmarkentitel(l)
                                        });
                                    }
                                }
                                if (legend.Count > 0)
                                {
                                    float legendheight = Graphic.PaintLegend(pdf.Canvas, legend, printarea, tablefontsize, false);
                                    printarea = new PrintArea(printarea.Left, printarea.Top + legendheight, printarea.Right, printarea.Bottom);
                                }
                            }
                        }

                        graphic.LeftChannel = channel;
                        graphic.DisplayRanges.UpdateValueRange(NORDELIX.DL.Evaluation.DisplayYAxis.Left, displayrange[i].Start, displayrange[i].End);

                        // Up to three charts per page share the area in strips, side by side in
                        // landscape and stacked in portrait. Example: 780 points wide, 3 per page,
                        // landscape gives strips of 260, the second from Left+260 to Left+520.
                        // Four or more use a 2x2 split, with chcnt 0-3 mapping to top-left,
                        // top-right, bottom-left and bottom-right.
                        if (graphicspp < 4)
                        {
                            if (graphicsorient == Orientation.Landscape)
                            {
                                float width = printarea.Width / graphicspp;
                                drawarea = new PrintArea(printarea.Left + chcnt * width, printarea.Top, printarea.Left + (chcnt + 1) * width, printarea.Bottom);
                            }
                            else
                            {
                                float height = printarea.Height / graphicspp;
                                drawarea = new PrintArea(printarea.Left, printarea.Top + chcnt * height, printarea.Right, printarea.Top + (chcnt + 1) * height);
                            }
                        }
                        else
                        {
                            float width = printarea.Width / 2;
                            float height = printarea.Height / 2;
                            switch(chcnt)
                            {
                                case 0:
                                    drawarea = new PrintArea(printarea.Left, printarea.Top, printarea.Left + width, printarea.Top + height);
                                    break;
                                case 1:
                                    drawarea = new PrintArea(printarea.Left + width, printarea.Top, printarea.Right, printarea.Top + height);
                                    break;
                                case 2:
                                    drawarea = new PrintArea(printarea.Left, printarea.Top + height, printarea.Left + width, printarea.Bottom);
                                    break;
                                case 3:
                                    drawarea = new PrintArea(printarea.Left + width, printarea.Top + height, printarea.Right, printarea.Bottom);
                                    break;
                            }
                        }

                        legend.Clear();
                        legend.Add(new LegendInfo()
                        {
                            Title = channel.NameAndUnit(""),
                            Color = DefaultColors.Channel(pagecnt).ToSKColor(),
                            Axis = DisplayYAxis.Left
                        });

                        // A failure while painting one channel's chart is swallowed, so the
                        // remaining channels still print.
                        try
                        {
                            if (legend.Count > 0)
                            {
                                float legendheight = graphic.PaintLegend(pdf.Canvas, legend, drawarea, tablefontsize, true);
                                drawarea = new PrintArea(drawarea.Left, drawarea.Top + legendheight, drawarea.Right, drawarea.Bottom);
                            }

                            graphic.LeftColor = DefaultColors.Channel(pagecnt);
                            graphic.PaintGraphic(pdf.Canvas, drawarea, Graphic.TextSize, measrecs, timemarks);
                        }
                        catch { }

                        pagecnt = (pagecnt + 1) % 4;
                        chcnt += 1;
                        // A page is ended as soon as its last slot is filled.
                        if (chcnt == graphicspp)
                        {
                            pdf.EndPage();
                            chcnt = 0;
                        }
                    }
                }

                // Ends a partly filled last page; a page that was filled exactly has already been
                // ended in the loop.
                if(chcnt > 0 && chcnt < graphicspp)
                {
                    pdf.EndPage();
                }
            }

            // Table section, only when there are records. Each column is as wide as the wider of
            // its title and a sample value, plus padding of MM2PT(4) with grid lines or MM2PT(2)
            // without. The time column uses the current time as its sample and Dataindex -1; the
            // others use 000000.000 and the channel index.
            if (opened && tablemode && measrecs.Count > 0)
            {
                string title, value;
                string timeformat = "dd/MM/yyyy HH:mm:ss";
                // Milliseconds are printed only for raw records; averaged records use whole
                // seconds.
                if (assistant.TimeWithMilliseconds && mctrl.Settings.PrintMeanInterval == 0) timeformat += ".fff";
                float padding = tablegrid ? pdf.MM2PT(4d) : pdf.MM2PT(2d);
                List<PrintColumnInfo> cols = new List<PrintColumnInfo>();

                title = Title;
                value = DateTime.Now.ToString(timeformat);
                cols.Add(new PrintColumnInfo()
                {
                    Title = Localization.Text(IDS.Datum_Zeit, true, ""),
                    Width = Math.Max(pdf.TextWidth(title, tablefontsize), pdf.TextWidth(value, tablefontsize)) + padding,
                    Dataindex = -1
                });
                for (int i = 0; i < assistant.Channels.Count; i++)
                {
                    channel = assistant.Channels[i];
                    if (channel.ShowInTable(NORDELIX.DL.Evaluation.Mode.Standard))
                    {
                        title = channel.NameAndUnit("");
                        value = "000000.000";
                        cols.Add(new PrintColumnInfo()
                        {
                            Title = channel.NameAndUnit(""),
                            Width = Math.Max(pdf.TextWidth(title, tablefontsize), pdf.TextWidth(value, tablefontsize)) + padding,
                            Dataindex = i
                        });
                    }
                }

                pdf.BeginPage(tableorient);
                pdf.InitTextOutput(tablefontsize, false);
                pdf.PaintHeader(Current.PdfHeader);
                PrintArea tablearea = pdf.RemainingArea;

                // Spaltenblöcke nebeneinander, falls die Tabelle schmal genug ist
                float tablewidth = 0;
                for (int j = 0; j < cols.Count; j++)
                {
                    tablewidth += cols[j].Width;
                }
                float spacing = pdf.MM2PT(1d);
                // blocks is how many copies of the table fit across the page with spacing between
                // them, and the columns are then scaled so the blocks exactly fill the width.
                // Example: 780 wide, table 250, spacing 3 gives floor(780/253)=3 blocks, block
                // width (780-6)/3=258 and scale 1.032. A table wider than the page gives one block
                // and a scale below 1, which shrinks the columns to fit.
                int blocks = (int)Math.Floor((double)(tablearea.Width / (tablewidth + spacing)));
                blocks = Math.Max(1, blocks);
                float blockwidth = blocks == 1 ? tablearea.Width : (tablearea.Width - (blocks - 1) * spacing) / blocks;
                float scale = blockwidth / tablewidth;
                for (int j = 0; j < cols.Count; j++)
                {
                    cols[j].Width *= scale;
                }
                tablewidth = blockwidth;

                // From here on, text output uses grid mode when tablegrid is set; the page header
                // above was painted with it off.
                pdf.InitTextOutput(tablefontsize, tablegrid);
                int block = 0;
                float blockleft = tablearea.Left;
                float xpos = blockleft;
                for (int j = 0; j < cols.Count; j++)
                {
                    pdf.PrintText(xpos, cols[j].Title);
                    xpos += cols[j].Width;
                }
                if (tablegrid) pdf.PrintGrid(blockleft, cols);
                pdf.LineFeed();

                // A new block starts when the cursor passes the last line that fits. The next
                // block begins at the top of the same page, and after the last block a new page
                // with its header is begun. Each block repeats the column titles.
                float maxypos = tablearea.Bottom - pdf.LineHeight;
                for (int i = 0; i < measrecs.Count; i++)
                {
                    if (pdf.YPos > maxypos)
                    {
                        block++;
                        if (block < blocks)
                        {
                            pdf.YPos = tablearea.Top;
                            blockleft = tablearea.Left + block * (tablewidth + spacing);
                        }
                        else
                        {
                            pdf.EndPage();
                            pdf.BeginPage(tableorient);
                            pdf.InitTextOutput(tablefontsize, false);
                            pdf.PaintHeader(Current.PdfHeader);
                            pdf.InitTextOutput(tablefontsize, tablegrid);
                            tablearea = pdf.RemainingArea;
                            blockleft = tablearea.Left;
                            block = 0;
                        }
                        xpos = blockleft;
                        for (int j = 0; j < cols.Count; j++)
                        {
                            pdf.PrintText(xpos, cols[j].Title);
                            xpos += cols[j].Width;
                        }
                        if (tablegrid) pdf.PrintGrid(blockleft, cols);
                        pdf.LineFeed();
                    }

                    MeasRecord mr = measrecs[i];
                    xpos = blockleft;
                    // Empty records still take one line, with grid if enabled, but print no text,
                    // so gaps in the data show as blank lines.
                    if (!mr.IsEmpty)
                    {
                        string text = mr.Time.ToString(timeformat);
                        pdf.PrintText(xpos, text);
                        xpos += cols[0].Width;
                        for (int j = 1; j < cols.Count; j++)
                        {
                            PrintColumnInfo col = cols[j];
                            // Dataindex is the channel index stored when the column was built; it
                            // selects both the channel and the record value.
                            channel = assistant.Channels[col.Dataindex];
                            double val = channel.AdjustValue(mr.GetVal(col.Dataindex));
                            text = channel.ValToText(val);
                            pdf.PrintText(xpos, text);
                            xpos += col.Width;
                        }
                    }
                    if (tablegrid) pdf.PrintGrid(blockleft, cols);
                    pdf.LineFeed();
                }
                pdf.EndPage();
            }

            // Only Close is guarded. On failure the user sees the file name, the localized error
            // text and the exception message, and false is returned.
            try
            {
                pdf.Close();
                return true;
            }
            catch (Exception e)
            {
                DisplayAlert(Path.GetFileName(path), Sys.Text.Join(Environment.NewLine, Localization.Text(IDS.SaveFileErrorMsg, true, ""), e.Message, true), Localization.Text(IDS.Ok, true, ""));
                return false;
            }
        }

        #endregion

        #region Protocol--- ----------------------------------------------------

        /// <summary>
        /// Opens the protocol page only for a test-evaluable session and only when it is not
        /// already current. The page gets BtnProtocolSaveAsPdfPressed, so an export started there
        /// returns to it.
        /// </summary>
        private void BtnTestProtocolPressed(object sender, EventArgs e)
        {
            if (Current.TestEvaluable && mctrl.Pages.Current != ProgPageID.DORREVAN)
            {
                mctrl.Pages.Current = ProgPageID.DORREVAN;
                ProtocolPage page = new ProtocolPage(ProtocolPageClosed, Current.Protocol, BtnProtocolSaveAsPdfPressed);
                Navigation.PushModalAsync(page, true);
            }
        }

        /// <summary>
        /// Restores the page id and pops the protocol page.
        /// </summary>
        void ProtocolPageClosed(object sender, ParameterisationEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            Navigation.PopModalAsync(true);
        }
        #endregion Protocol

        #region Common ---------------------------------------------------------

        /// <summary>
        /// Builds a multi-select list whose first entry, number 0, is the master switch for showing
        /// time marks. The remaining entries are the protocol's available marks, listed by their
        /// own numbers with their Enabled state. Without a protocol only the master switch appears.
        /// </summary>
        private void BtnTimeMarksPressed(object sender, EventArgs e)
        {
            selectedTimeMarks = new SelectChannelArgs()
            {
                Title = Localization.Text(IDS.Zeitmarken, true, ""),
                OnClosed = SelectTimeMarksPageClosed,
                MultiSelect = true
            };

            SelectChannelData st;

            st = new SelectChannelData();
            st.Number = 0;
            st.Title = Localization.Text(IDS.Anzeigen, true, ""); 
            st.Selected = assistant.ShowTimeMarks;
            selectedTimeMarks.Channels.Add(st);


            List<TestTimeMark> marks = Current.Protocol?.Zeitmarken;

            if(marks != null)
            {
                for (int i = 0; i < marks.Count; i++)
                {
                    TestTimeMark ttm = marks[i];
                    if (ttm.Available)
                    {
                        st = new SelectChannelData();
                        st.Number = ttm.Number;
                        st.Title = ttm.Number.ToString() + ": " + Current.Protocol.Zeitmarkentitel(i);
                        st.Selected = ttm.Enabled;
                        selectedTimeMarks.Channels.Add(st);
                    }
                }
            }

            if (mctrl.Pages.Current != ProgPageID.SelectChannels)
            {
                mctrl.Pages.Current = ProgPageID.SelectChannels;
                SelectChannelPage page = new SelectChannelPage(selectedTimeMarks);
                Navigation.PushModalAsync(page, true);
            }
        }

        void SelectTimeMarksPageClosed(object sender, PageClosedEventArgs e)
        {
            mctrl.Pages.Current = pageid;
            if (e.Result == ProgPageResult.OK && selectedTimeMarks != null)
            {
                if (MainThread.IsMainThread)
                {
                    UpdateShownTimeMarks(selectedTimeMarks.Channels);
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        UpdateShownTimeMarks(selectedTimeMarks.Channels);
                    });
                }
            }
        }

        /// <summary>
        /// Entry 0 sets the assistant's show flag, and any other entry enables or disables every
        /// protocol mark with that number. The chart flag is then recomputed, still requiring a
        /// test-evaluable session, and the canvas is repainted.
        /// </summary>
        private void UpdateShownTimeMarks(ObservableCollection<SelectChannelData> Selected)
        {
            List<TestTimeMark> marks = Current.Protocol?.Zeitmarken;

            foreach (SelectChannelData sst in Selected)
            {
                if(sst.Number == 0)
                {
                    assistant.ShowTimeMarks = sst.Selected;
                }
                else
                {
                    if(marks != null)
                    {
                        for (int i = 0; i < marks.Count; i++)
                        {
                            if (marks[i].Number == sst.Number)
                            {
                                marks[i].Enabled = sst.Selected;
                            }
                        }
                    }
                }
            }
            Graphic.ShowTimeMarks = Current.TestEvaluable && assistant.ShowTimeMarks;
            Graphic.Canvas.InvalidateSurface();
        }

        #endregion Common
    }
}
