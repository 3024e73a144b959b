/*
 * Drives the launcher window: on load it reads the StarCraft II install path from the registry,
 * finds every campaign.xml beneath its Maps folder and lists the parsed campaigns by title.
 * Choosing a campaign fills the detail panel and, when the campaign asks for a visible file list,
 * sizes that list to its row count. The launch button passes the chosen or default map to the
 * game's switcher and closes the app. An options page swaps the details for launcher info and
 * buttons to open any map file or rescan. Shared state is sc2folder, set by ReadReg and read
 * elsewhere, and campaigns, whose order matches the ACampaigns items so one index serves both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace CLauncherWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Shown as the version line on the options page.
        /// </summary>
        private const string clauncherver = "BETA 1";

        /// <summary>
        /// Install path from the registry, joined to "Maps" and "Support\SC2Switcher.exe" with no
        /// separator added, so it must already end with one.
        /// </summary>
        private string sc2folder;
        /// <summary>
        /// Kept in the same order as the ACampaigns items, so a list index picks the matching
        /// campaign.
        /// </summary>
        private List<Campaign> campaigns = new List<Campaign>();

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ReadReg must run before Scan, because Scan builds its search path from sc2folder.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //load registry
            this.ReadReg();
            //scan for campaigns
            this.Scan();
        }

        private void ReadReg()
        {
            RegistryKey SC2 = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Blizzard Entertainment\StarCraft II Retail");
            if (SC2 == null)
            {
                // A missing key means no install path can be found, so the app stops.
                MessageBox.Show("Error locating SC2 folder", "Error 1", MessageBoxButton.OK, MessageBoxImage.Stop);
                Application.Current.Shutdown();
                // Shutdown does not end this method, so the return is needed; without it SC2.Close
                // would be called on null.
                return;
            }
            try
            {
                // Appending "" turns a missing value (null) into an empty string, so the scan
                // would then look at a relative "Maps" folder.
                sc2folder = SC2.GetValue("INSTALLPATH") + "";
            }
            catch (Exception)
            {
                MessageBox.Show("Error while locating SC2 folder", "Error 2", MessageBoxButton.OK, MessageBoxImage.Stop);
                Application.Current.Shutdown();
            }
            SC2.Close();
        }
        /// <summary>
        /// Every campaign.xml below the maps folder is loaded and sorted by title; the first one is
        /// then selected, which triggers SelectionChanged and shows it. A malformed file is skipped;
        /// when every file is skipped the blank page is shown.
        /// </summary>
        private void Scan()
        {
            List<string> files = new List<string>();
            ScanDir(files, sc2folder + "Maps");
            if (files.Count > 0)
            {
                campaigns.Clear();
                foreach (string file in files)
                {
                    try
                    {
                        campaigns.Add(new Campaign(file));
                    }
                    catch (Exception)
                    {
                        // A malformed campaign.xml is left out so the others still load.
                    }
                }
                // Sorting campaigns itself, before the list is filled, keeps list positions and
                // campaign indices aligned.
                campaigns.Sort(delegate(Campaign x, Campaign y)
                {
                    return String.Compare(x.title, y.title);
                });
                ACampaigns.Items.Clear();
                foreach (Campaign campaign in campaigns)
                {
                    ACampaigns.Items.Add(campaign.title);
                }
                ACampaigns.SelectedIndex = 0;
                if (campaigns.Count == 0)
                {
                    ShowBlank();
                }
            }
            else
            {
                campaigns.Clear();
                ACampaigns.Items.Clear();
                ShowBlank();
            }
        }
        /// <summary>
        /// Depth-first walk that collects campaign.xml only from subfolders of dir, never from dir
        /// itself; a campaign.xml lying directly in Maps is not found. Each folder's own file is
        /// added before those of its descendants.
        /// </summary>
        private void ScanDir(List<string> files, string dir)
        {
            if (System.IO.Directory.Exists(dir))
            {
                foreach (string subdir in System.IO.Directory.GetDirectories(dir))
                {
                    foreach (string campaignfile in System.IO.Directory.GetFiles(subdir, "campaign.xml"))
                    {
                        files.Add(campaignfile);
                    }
                    this.ScanDir(files, subdir);
                }
            }
        }
        /// <summary>
        /// The background image is always the default resource, whatever the campaign sets.
        /// </summary>
        private void ShowCampaign(Campaign campaign)
        {
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.UriSource = new System.Uri("pack://application:,,,/CLauncherWPF;component/Images/BGDefault.png");
            bi.EndInit();
            this.CImg.Source = bi;

            this.CTitle.Content=campaign.title;
            this.CAuthor.Content="by: "+campaign.author;
            this.CVersion.Content="version: "+campaign.version;
            this.CAuthor.Visibility = System.Windows.Visibility.Visible;
            this.CVersion.Visibility = System.Windows.Visibility.Visible;
            this.CDescription.Text=campaign.description;
            if (campaign.website != "")
            {
                this.CWebsite.Visibility = System.Windows.Visibility.Visible;
                // The tooltip's content doubles as the link target that CWebsite_Click reads back.
                ToolTip tt = (this.CWebsite.ToolTip as ToolTip);
                tt.Content = campaign.website;
                this.CWebsite.ToolTip = tt;
            }
            else
            {
                this.CWebsite.Visibility = System.Windows.Visibility.Hidden;
            }
            // A show count of 0 hides the file list entirely; any other count is clamped to 3..22
            // rows.
            if (campaign.filesshow > 0)
            {
                if (campaign.filesshow < 3)
                {
                    // The clamped value is written back into the campaign, so later calls see it.
                    campaign.filesshow = 3;
                }
                if (campaign.filesshow > 22)
                {
                    campaign.filesshow = 22;
                }
                // Each row past three adds 19 units; tops move up by addH while heights grow by
                // addH, so bottom edges stay put. Example: the default show count of 8 gives addH
                // 95, MList top 436+19-95=360 and height 154, bottom 514, the same as with 3 rows
                // (top 455, height 59).
                int addH = (campaign.filesshow - 3) * 19;
                MBackgroundTop.Margin = new Thickness(325, 425 + 19 - addH, 0, 0);
                MBackgroundBottom.Margin = new Thickness(325, 457 + 19 - addH, 0, 0);
                MBackgroundBottom.Height = 45 + addH;
                MBorderTop.Margin = new Thickness(324, 422 + 19 - addH, 0, 0);
                MBorderLeft.Height = 12 + addH;
                MBorderLeft.Margin = new Thickness(324, 456 + 19 - addH, 0, 0);
                MBorderRight.Height = 12 + addH;
                MBorderRight.Margin = new Thickness(793, 480 + 19 - addH, 0, 0);
                MList.Height = 59 + addH;
                MList.Margin = new Thickness(349, 436 + 19 - addH, 0, 0);

                MBackgroundTop.Visibility = System.Windows.Visibility.Visible;
                MBackgroundBottom.Visibility = System.Windows.Visibility.Visible;
                MBorderTop.Visibility = System.Windows.Visibility.Visible;
                MBorderBottom.Visibility = System.Windows.Visibility.Visible;
                MBorderLeft.Visibility = System.Windows.Visibility.Visible;
                MBorderRight.Visibility = System.Windows.Visibility.Visible;
                MList.Visibility = System.Windows.Visibility.Visible;

                MList.Items.Clear();
                foreach (Campaign.CampaignFile file in campaign.files)
                {
                    MList.Items.Add(file.title);
                }
                // Preselects the campaign's default file, which MLaunch_Click reads back through
                // MList.SelectedIndex.
                MList.SelectedIndex = campaign.defaultindex;
            }
            else
            {
                MBackgroundTop.Visibility = System.Windows.Visibility.Hidden;
                MBackgroundBottom.Visibility = System.Windows.Visibility.Hidden;
                MBorderTop.Visibility = System.Windows.Visibility.Hidden;
                MBorderBottom.Visibility = System.Windows.Visibility.Hidden;
                MBorderLeft.Visibility = System.Windows.Visibility.Hidden;
                MBorderRight.Visibility = System.Windows.Visibility.Hidden;
                MList.Visibility = System.Windows.Visibility.Hidden;
            }
            MLaunch.Visibility = System.Windows.Visibility.Visible;
            OCustomFile.Visibility = System.Windows.Visibility.Hidden;
            ORescan.Visibility = System.Windows.Visibility.Hidden;
        }
        private void ShowBlank()
        {
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.UriSource = new System.Uri("pack://application:,,,/CLauncherWPF;component/Images/BGDefault.png");
            bi.EndInit();
            this.CImg.Source = bi;

            this.CTitle.Content = "No campaigns found";
            this.CAuthor.Visibility = System.Windows.Visibility.Hidden;
            this.CVersion.Visibility = System.Windows.Visibility.Hidden;
            this.CWebsite.Visibility = System.Windows.Visibility.Hidden;
            // Shows the folder that was searched, so a wrong install path is visible to the user.
            this.CDescription.Text = "Could not find any campaign.xml files in\n" + sc2folder + "Maps";

            MBackgroundTop.Visibility = System.Windows.Visibility.Hidden;
            MBackgroundBottom.Visibility = System.Windows.Visibility.Hidden;
            MBorderTop.Visibility = System.Windows.Visibility.Hidden;
            MBorderBottom.Visibility = System.Windows.Visibility.Hidden;
            MBorderLeft.Visibility = System.Windows.Visibility.Hidden;
            MBorderRight.Visibility = System.Windows.Visibility.Hidden;
            MList.Visibility = System.Windows.Visibility.Hidden;

            MLaunch.Visibility = System.Windows.Visibility.Hidden;
            OCustomFile.Visibility = System.Windows.Visibility.Hidden;
            ORescan.Visibility = System.Windows.Visibility.Hidden;
        }

        public static readonly Color filesborder = Color.FromRgb(0, 192, 255);
        /// <summary>
        /// Same hue as filesborder with alpha 64 of 255, about a quarter opaque.
        /// </summary>
        public static readonly Color filesbackground = Color.FromArgb(64, 0, 192, 255);

        private void AOptions_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Media.Imaging.BitmapImage bi = new System.Windows.Media.Imaging.BitmapImage();
            bi.BeginInit();
            bi.UriSource = new System.Uri("pack://application:,,,/CLauncherWPF;component/Images/BGGrey.png");
            bi.EndInit();
            this.CImg.Source = bi;

            this.CTitle.Content = "SC2 Campaign Launcher";
            this.CAuthor.Content = "by: Dormevo";
            this.CVersion.Content = "version: " + clauncherver;
            this.CAuthor.Visibility = System.Windows.Visibility.Visible;
            this.CVersion.Visibility = System.Windows.Visibility.Visible;
            this.CDescription.Text = "SC2 maps folder:\n" + sc2folder + "Maps";
            this.CWebsite.Visibility = System.Windows.Visibility.Visible;
            ToolTip tt = (this.CWebsite.ToolTip as ToolTip);
            tt.Content = "http://www.launcher-forum.example/forum/viewtopic.php?f=76&t=3835&start=36";
            this.CWebsite.ToolTip = tt;

            MBackgroundTop.Visibility = System.Windows.Visibility.Hidden;
            MBackgroundBottom.Visibility = System.Windows.Visibility.Hidden;
            MBorderTop.Visibility = System.Windows.Visibility.Hidden;
            MBorderBottom.Visibility = System.Windows.Visibility.Hidden;
            MBorderLeft.Visibility = System.Windows.Visibility.Hidden;
            MBorderRight.Visibility = System.Windows.Visibility.Hidden;
            MList.Visibility = System.Windows.Visibility.Hidden;

            MLaunch.Visibility = System.Windows.Visibility.Hidden;
            OCustomFile.Visibility = System.Windows.Visibility.Visible;
            ORescan.Visibility = System.Windows.Visibility.Visible;

            // Clearing the selection lets a click on the same campaign fire SelectionChanged
            // again; the -1 this produces is ignored by the handler's range check.
            ACampaigns.UnselectAll();
        }

        private void CWebsite_Click(object sender, RoutedEventArgs e)
        {
            ToolTip tt = (this.CWebsite.ToolTip as ToolTip);
            string ttc = tt.Content.ToString();
            if (Regex.Match(ttc, "^https?://", RegexOptions.IgnoreCase).Success)
            {
                System.Diagnostics.Process.Start(ttc);
            }
        }

        private void ACampaigns_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against -1 from UnselectAll or Items.Clear and against any index past the
            // loaded campaigns.
            if (this.ACampaigns.SelectedIndex >= 0 && this.ACampaigns.SelectedIndex < campaigns.Count)
            {
                ShowCampaign(campaigns[this.ACampaigns.SelectedIndex]);
            }
        }

        private void MLaunch_Click(object sender, RoutedEventArgs e)
        {
            // With the file list hidden there is no user choice, so Mission(-1) falls back to the
            // campaign's default file; a visible list with nothing selected also gives -1 and the
            // same fallback.
            if (campaigns[ACampaigns.SelectedIndex].filesshow > 0)
            {
                Launch(campaigns[ACampaigns.SelectedIndex].Mission(MList.SelectedIndex));
            }
            else
            {
                Launch(campaigns[ACampaigns.SelectedIndex].Mission(-1));
            }
        }

        private void OCustomFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog d = new OpenFileDialog();
            d.Filter = "SC2 maps|*.SC2Map";
            d.Title = "Select a map file";
            // Starts in the same Maps folder the scan uses.
            d.InitialDirectory = (sc2folder + "Maps");
            if (d.ShowDialog() == true)
            {
                Launch(d.FileName);
            }
        }

        /// <summary>
        /// A path that does not exist is silently ignored and the window stays open.
        /// </summary>
        private void Launch(string filename)
        {
            if (System.IO.File.Exists(filename))
            {
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = sc2folder + @"Support\SC2Switcher.exe";
                // Quoting keeps a map path with spaces as a single argument.
                psi.Arguments = "\"" + filename + "\"";
                Process.Start(psi);
                // The launcher closes once the switcher process has been started.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Rereads the registry first, so a changed install path is picked up before the folders
        /// are scanned again.
        /// </summary>
        private void ORescan_Click(object sender, RoutedEventArgs e)
        {
            //load registry
            this.ReadReg();
            //scan for campaigns
            this.Scan();
        }
    }
}
