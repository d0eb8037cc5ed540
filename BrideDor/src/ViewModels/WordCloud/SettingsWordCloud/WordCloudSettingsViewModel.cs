/*
 * Holds the word cloud settings a view binds to: option lists for each choice, the selected values
 * with their defaults, and commands that act on them. Regenerating reads the document text through
 * the GetDocText delegate and posts a request built from the current settings to the word cloud
 * API. It then downloads the returned image into a temporary .jpg and publishes that file's path
 * as ImagePath. Each regeneration gets its own RegenState, kept as CurrentRegenState; the cancel
 * command flags it so a late result is dropped. Copy works from the local file at ImagePath, while
 * save downloads again from the stored response URL.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;
using BrideDor.PritenoService;
using MelmeFen.ViewModels;
using PRITENOOfficeMonitor;
using TelroRia.SDK.Model;
using static TelroRia.SDK.Model.WordCloudRequest;

namespace BrideDor.ViewModels.WordCloud.SettingsWordCloud
{
    /// <summary>
    /// Every settable property below raises PropertyChanged only when its value actually changes;
    /// string properties compare ordinally, so a change in letter case alone still counts as a
    /// change.
    /// </summary>
    public class WordCloudSettingsViewModel : ViewModelBase
    {
        private ICommand _cmdSetSize;
        private ICommand _cmdCancelCurrentOperation;
        private ICommand _cmdRegenerate;
        private ICommand _cmdCopyImageToClipboard;
        private ICommand _cmdSaveImage;
        /// <summary>
        /// Image URL from the last word cloud response; it is replaced only once a response
        /// arrives, so a regenerate that fails in the post keeps the previous value for
        /// CmdSaveImage.
        /// </summary>
        private string _wordCloudImage;

        public ObservableCollection<OrientationEnum> OrientationOptions
        {
            get => _orientationOptions;
            set
            {
                if (Equals(OrientationOptions, value)) return;
                _orientationOptions = value;
                RaisePropertyChanged(nameof(OrientationOptions));
            }
        }

        public ObservableCollection<CaseMethodEnum> CaseMethodOptions
        {
            get => _caseMethodOptions;
            set
            {
                if (Equals(CaseMethodOptions, value)) return;
                _caseMethodOptions = value;
                RaisePropertyChanged(nameof(CaseMethodOptions));
            }
        }

        public ObservableCollection<string> FontNameOptions
        {
            get => _fontNameOptions;
            set
            {
                if (Equals(FontNameOptions, value)) return;
                _fontNameOptions = value;
                RaisePropertyChanged(nameof(FontNameOptions));
            }
        }

        public ObservableCollection<string> PaletteNameOptions
        {
            get => _paletteNameOptions;
            set
            {
                if (Equals(PaletteNameOptions, value)) return;
                _paletteNameOptions = value;
                RaisePropertyChanged(nameof(PaletteNameOptions));
            }
        }

        public ObservableCollection<StyleEnum> StyleOptions
        {
            get => _styleOptions;
            set
            {
                if (Equals(StyleOptions, value)) return;
                _styleOptions = value;
                RaisePropertyChanged(nameof(StyleOptions));
            }
        }

        public ObservableCollection<LanguageEnum> LanguageOptions
        {
            get => _languageOptions;
            set
            {
                if (Equals(LanguageOptions, value)) return;
                _languageOptions = value;
                RaisePropertyChanged(nameof(LanguageOptions));
            }
        }

        /// <summary>
        /// Overwritten with the trimmed document text at the start of each regenerate, so a value
        /// set here directly is not what gets sent.
        /// </summary>
        public string Text
        {
            get => _text;
            set
            {
                if (string.Equals(_text, value, StringComparison.Ordinal)) return;
                _text = value;
                RaisePropertyChanged(nameof(Text));
            }
        }

        public OrientationEnum Orientation
        {
            get => _orientation;
            set
            {
                if (_orientation == value) return;
                _orientation = value;
                RaisePropertyChanged(nameof(Orientation));
            }
        }

        public CaseMethodEnum CaseMethod
        {
            get => _caseMethod;
            set
            {
                if (_caseMethod == value) return;
                _caseMethod = value;
                RaisePropertyChanged(nameof(CaseMethod));
            }
        }

        public string PaletteName
        {
            get => _paletteName;
            set
            {
                if (string.Equals(_paletteName, value, StringComparison.Ordinal)) return;
                _paletteName = value;
                RaisePropertyChanged(nameof(PaletteName));
            }
        }

        /// <summary>
        /// Passed to the request as is; no range check is made here.
        /// </summary>
        public int MaximumWordCount
        {
            get => _maximumWordCount;
            set
            {
                if (_maximumWordCount == value) return;
                _maximumWordCount = value;
                RaisePropertyChanged(nameof(MaximumWordCount));
            }
        }

        public bool RemoveCommonWords
        {
            get => _removeCommonWords;
            set
            {
                if (_removeCommonWords == value) return;
                _removeCommonWords = value;
                RaisePropertyChanged(nameof(RemoveCommonWords));
            }
        }

        public string FontName
        {
            get => _fontName;
            set
            {
                if (string.Equals(_fontName, value, StringComparison.Ordinal)) return;
                _fontName = value;
                RaisePropertyChanged(nameof(FontName));
            }
        }

        /// <summary>
        /// Width and Height go straight into the request. CmdSetSize only assigns positive values,
        /// but the setters themselves accept any integer.
        /// </summary>
        public int Width
        {
            get => _width;
            set
            {
                if (_width == value) return;
                _width = value;
                RaisePropertyChanged(nameof(Width));
            }
        }

        public int Height
        {
            get => _height;
            set
            {
                if (_height == value) return;
                _height = value;
                RaisePropertyChanged(nameof(Height));
            }
        }

        public bool OnlySentimentWords
        {
            get => _onlySentimentWords;
            set
            {
                if (_onlySentimentWords == value) return;
                _onlySentimentWords = value;
                RaisePropertyChanged(nameof(OnlySentimentWords));
            }
        }

        public StyleEnum Style
        {
            get => _style;
            set
            {
                if (_style == value) return;
                _style = value;
                RaisePropertyChanged(nameof(Style));
            }
        }

        public LanguageEnum Language
        {
            get => _language;
            set
            {
                if (_language == value) return;
                _language = value;
                RaisePropertyChanged(nameof(Language));
            }
        }

        public string Credentials
        {
            get => _credentials;
            set
            {
                if (string.Equals(_credentials, value, StringComparison.Ordinal)) return;
                _credentials = value;
                RaisePropertyChanged(nameof(Credentials));
            }
        }

        private CancellationTokenSource CancellationTokenSource
        {
            get => _cancellationTokenSource;
            set
            {
                if (Equals(_cancellationTokenSource, value)) return;
                _cancellationTokenSource = value;
                RaisePropertyChanged(nameof(CancellationTokenSource));
            }
        }

        #region Commands

        /// <summary>
        /// Built once on first access and cached, as every command below is.
        /// </summary>
        public ICommand CmdSetSize
        {
            get
            {
                return _cmdSetSize ?? (_cmdSetSize = new DelegateCommand(p =>
                {
                    // The parameter is read from its string form; null becomes an empty string,
                    // which fails the parse and makes the command a no-op.
                    if (!int.TryParse((p ?? "").ToString(), out var dimensions)) return;

                    // The parameter packs both sides as width*10000+height: 8000600 gives
                    // 8000600/10000 = 800, then 800 % 10000 = 800 for width, and 8000600 % 10000 =
                    // 600 for height.
                    var width = (dimensions / 10000) % 10000;
                    var height = dimensions % 10000;

                    // A zero product means one side is zero, as with 800, which gives width 0. A
                    // negative input such as -8000600 gives -800 and -600, whose product is
                    // positive, so the sign checks reject it.
                    if ((width * height) == 0 || 0 > width || 0 > height) return;

                    Width = width;
                    Height = height;
                }));
            }
        }

        public ICommand CmdRegenerate
        {
            get
            {
                return _cmdRegenerate ?? (_cmdRegenerate = new DelegateCommand(async p =>
                {
                    // GetDocText is assigned by the owner; if it is null the text is empty and the
                    // command only clears the image.
                    var text = GetDocText?.Invoke() ?? "";
                    Text = text.Trim();
                    // Empty text clears ImagePath, which also turns IsImageSet false, and nothing
                    // is sent.
                    if (string.IsNullOrEmpty(Text.Trim()))
                    {
                        ImagePath = null;
                        return;
                    }

                    // The request captures the settings as they are now; changing them while the
                    // request is running does not affect it.
                    WordCloudRequest request = new WordCloudRequest(Text, Orientation,
                            CaseMethod,
                            PaletteName,
                            MaximumWordCount,
                            RemoveCommonWords,
                            FontName,
                            Width,
                            Height,
                            OnlySentimentWords,
                            Style,
                            null,
                            Language,
                            null);

                    try
                    {
                        IsBusy = true;
                        // A fresh state per run becomes CurrentRegenState, so the cancel command
                        // flags only the state of the latest run.
                        var rs = new RegenState();
                        CurrentRegenState = rs;
                        WordCloudResponse wordCloudResponse = null;
                        wordCloudResponse = (await PritenoApiFactory.WordCloudApi().PostAsync(request)).Result;
                        // Checked once the post completes, so a cancel pressed meanwhile discards
                        // the response before any download starts.
                        if (rs.IsCancelled)
                        {
                            return;
                        }

                        var wordCloudImg = wordCloudResponse.Url;
                        _wordCloudImage = wordCloudImg;


                        using (var webClient = new WebClient())
                        {
                            // The preview is fetched from the address GetWebsiteUrl builds from
                            // the response URL.
                            var downloadAddress = PritenoSettings.Instance.GetWebsiteUrl(_wordCloudImage);
                            // GetTempFileName creates an empty file to reserve a unique name. That
                            // file is deleted and the name with .jpg appended becomes the download
                            // target, so the image lands in a new file.
                            var tempFile = Path.GetTempFileName();
                            File.Delete(tempFile);
                            var filePath = tempFile + ".jpg";
                            rs.Client = webClient;
                            rs.FileName = filePath;
                            // The continuation checks the cancel flag first, so a cancelled run
                            // never publishes its image. Otherwise GetResult rethrows any download
                            // failure, which reaches the catch below through the awaited
                            // continuation task before ImagePath is set.
                            await webClient.DownloadFileTaskAsync(downloadAddress, filePath).ContinueWith(ts =>
                            {
                                if (rs?.IsCancelled == true) return;
                                ts.GetAwaiter().GetResult();

                                ImagePath = rs?.FileName;
                                IsBusy = false;
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures in the post, the download or the continuation are logged and
                        // swallowed, and ImagePath keeps its previous value.
                        GlobalExceptionHandler.LogError(ex);
                        return;
                    }
                    finally
                    {
                        // Runs on every exit, including the cancelled, empty-response and failed
                        // paths, so the busy flag is cleared when each run ends.
                        IsBusy = false;
                    }
                }));
            }
        }

        /// <summary>
        /// Completion handler for an event-based download that expects the run's RegenState as
        /// UserState. A cancelled download only clears the busy flag, while a flagged state drops
        /// the result and leaves IsBusy as it is.
        /// </summary>
        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                IsBusy = false;
                return;
            }

            var rs = e.UserState as RegenState;
            if (rs?.IsCancelled == true) return;

            ImagePath = rs?.FileName;
            IsBusy = false;
        }

        public ICommand CmdCancelCurrentOperation
        {
            get
            {
                return _cmdCancelCurrentOperation ?? (_cmdCancelCurrentOperation = new DelegateCommand(p =>
                {
                    // Only marks the state; the pending run sees the flag after its post or in its
                    // download continuation and drops its result. IsBusy is cleared at once so the
                    // view is released before that run ends.
                    CurrentRegenState?.SetCancelled();
                    IsBusy = false;
                }));
            }
        }

        /// <summary>
        /// Read on every regenerate rather than captured once, so the owner can replace it between
        /// runs.
        /// </summary>
        public Func<string> GetDocText;

        private bool _isBusy;

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) return;
                _isBusy = value;
                RaisePropertyChanged(nameof(IsBusy));
            }
        }

        public ICommand CmdCopyImageToClipboard
        {
            get
            {
                return _cmdCopyImageToClipboard ?? (_cmdCopyImageToClipboard = new DelegateCommand(p =>
                {
                    // Requires ImagePath to be set; IsImageSet exposes that to the view.
                    BitmapImage image = new BitmapImage(new Uri(ImagePath));
                    var width = image.Width;
                    var height = image.Height;

                    // The image is redrawn into a 96 DPI bitmap sized from its width and height in
                    // device-independent units, rounded to whole pixels, and that bitmap is placed
                    // on the clipboard.
                    RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Round(width), (int)Math.Round(height), 96, 96, PixelFormats.Default);
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext context = drawingVisual.RenderOpen())
                    {
                        context.DrawImage(image, new Rect(0, 0, image.Width, image.Height));
                    }
                    bmp.Render(drawingVisual);
                    Clipboard.SetImage(bmp);
                }));
            }
        }

        public ICommand CmdSaveImage
        {
            get
            {
                return _cmdSaveImage ?? (_cmdSaveImage = new DelegateCommand(p =>
                {
                    // The parameter must be the destination path as a string; anything else makes
                    // this a no-op.
                    if (!(p is string filePath)) return;

                    using (var webClient = new WebClient())
                    {
                        // Downloads again from the service base path plus the stored response URL
                        // instead of copying the temporary file; the call blocks until the file is
                        // written.
                        var downloadAddress = PritenoSettings.Instance.PritenoServiceBasePath + _wordCloudImage;
                        webClient.DownloadFile(downloadAddress, filePath);
                    }
                }));
            }
        }
        #endregion Commands


        public bool IsImageSet => ImagePath != null;

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                if (string.Equals(_imagePath, value, StringComparison.Ordinal)) return;
                _imagePath = value;
                // Also notifies the copy command and IsImageSet, so bindings that depend on
                // whether an image exists refresh along with the path.
                RaisePropertyChanged(nameof(CmdCopyImageToClipboard));
                RaisePropertyChanged(nameof(IsImageSet));
                RaisePropertyChanged(nameof(ImagePath));
            }
        }



        /// <summary>
        /// Option lists for the view's choosers; each default value assigned further down is one of
        /// these entries.
        /// </summary>
        private ObservableCollection<OrientationEnum> _orientationOptions = new ObservableCollection<OrientationEnum>
        {
            OrientationEnum.Dynamic,
            OrientationEnum.Mixed,
            OrientationEnum.Horizontal,
            OrientationEnum.AlmostHorizontal,
            OrientationEnum.Vertical,
            OrientationEnum.AlmostVertical,
        };

        private ObservableCollection<CaseMethodEnum> _caseMethodOptions = new ObservableCollection<CaseMethodEnum>
        {
            CaseMethodEnum.LowerCase,
            CaseMethodEnum.CaseSensitive,
            CaseMethodEnum.Lemmatize,
            CaseMethodEnum.UpperCase,
        };

        private ObservableCollection<string> _fontNameOptions = new ObservableCollection<string>
        {
            "Arial",
            "Arial Narrow",
            "Berylium",
            "Boopee",
            "Coolvetica Rg",
            "Cooper-Black",
            "Duality",
            "Expressway Cd El",
            "Gnuolane Rg",
            "Gunplay",
            "Kenyan Coffee Rg",
            "Lobster Two",
            "Owned",
            "Primer Print",
            "Sexsmith",
            "Silentina Movie",
            "Steelfish Rg",
            "Superclarendon Rg",
            "Tank",
            "Teen",
            "Telephoto",
            "Vigo",
        };

        private ObservableCollection<string> _paletteNameOptions = new ObservableCollection<string>
        {
            "Default",
            "TelroRia",
            "Black On White",
            "Sun Set",
            "Curry",
            "Forest",
            "Midnight Forest",
            "Field of Flowers",
            "Vluevell Glade",
            "Landscape",
            "Bright",
            "Army",
            "Coffee Lover",
            "Sky",
            "I Love Purple",
            "Aqua",
            "Gingko",
            "Earthy",
            "Sand",
            "Goldfish Tank",
        };

        private ObservableCollection<StyleEnum> _styleOptions = new ObservableCollection<StyleEnum>
        {
            StyleEnum.Cutout,
            StyleEnum.Mask,
            StyleEnum.Pillow,
            StyleEnum.Ribbon,
            StyleEnum.RibbonAlt,
            StyleEnum.SheetOfPaper,
            StyleEnum.Squircle,
            StyleEnum.Star
        };

        private ObservableCollection<LanguageEnum> _languageOptions = new ObservableCollection<LanguageEnum>
        {
            LanguageEnum.EN,
            LanguageEnum.DE,
            LanguageEnum.ES,
            LanguageEnum.FR,
        };

        /// <summary>
        /// Defaults for a new instance: an 800 by 600 image, at most 150 words, common words
        /// removed, sentiment filtering off.
        /// </summary>
        private string _text = "";
        private string _imagePath;
        private OrientationEnum _orientation = OrientationEnum.AlmostHorizontal;
        private CaseMethodEnum _caseMethod = CaseMethodEnum.LowerCase;
        private string _paletteName = "TelroRia";
        private int _maximumWordCount = 150;
        private bool _removeCommonWords = true;
        private string _fontName = "Tank";
        private int _width = 800;
        private int _height = 600;
        private bool _onlySentimentWords;

        private StyleEnum _style = StyleEnum.Ribbon;
        private LanguageEnum _language = LanguageEnum.EN;
        private string _credentials;

        private CancellationTokenSource _cancellationTokenSource;
        private RegenState _currentRegenState;

        private RegenState CurrentRegenState
        {
            get => _currentRegenState;
            set
            {
                if (Equals(_currentRegenState, value)) return;
                _currentRegenState = value;
                // Also notifies the cancel command, so bindings to it refresh when a new run
                // starts.
                RaisePropertyChanged(nameof(CmdCancelCurrentOperation));
                RaisePropertyChanged(nameof(CurrentRegenState));
            }
        }
    }
}
