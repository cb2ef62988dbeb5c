/*
 * Shows the notes list and the tag list, both bound to the shared ViewModel's collections, and
 * opens the play page or the tag-filtered page when an item is tapped. A per-note menu can pin a
 * start tile, open the editor or delete the note, and the application bar menu deletes all notes.
 * Deleting removes, in order, the note's tile, its recording file and its tile picture, then the
 * database row, which is saved immediately.
 */
using Microsoft.Phone.Controls;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Shell;
using System.Data.Linq;
using VoiceNotes.Model;

namespace VoiceNotes
{
    public partial class VoiceList : PhoneApplicationPage
    {
        //实例化一个应用程序设置字典
        IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;

        public VoiceList()
        {
            InitializeComponent();
            // Binds to the collection instances that exist now, so Add, Del and Clear on them show
            // up in the lists.
            lstTag.ItemsSource  = App.VM.ItemsTag;//加载DataContext
            lstVoice.ItemsSource = App.VM.ItemsVoice;
            //构建应用程序工具栏
            ApplicationBar = new ApplicationBar();
            ApplicationBar.Opacity = 0.99;
            // Minimized mode shows only the menu ellipsis, which suits a bar that holds only a
            // menu item.
            ApplicationBar.Mode = ApplicationBarMode.Minimized;
            //创建托管方法的事件
            ApplicationBarMenuItem delAll = new ApplicationBarMenuItem();
            delAll.Text = "全部删除";
            delAll.Click += (s, e) =>
            {
                var r = MessageBox.Show("你确定要删除所有记事吗?", "删除", MessageBoxButton.OKCancel);
                //删除对话框
                if (r == MessageBoxResult.OK)
                {
                    ShellTile TileToFind = null; //与删除的图块对应的图块
                    // Cleanup walks ItemsVoice before the collection is cleared below; clearing
                    // first would leave nothing to iterate, and the tiles and files would stay
                    // behind.
                    foreach (var item in App.VM.ItemsVoice)
                    {
                        // Tiles are matched by the id at the end of their URI, so a memo with id 1
                        // does not match a tile for id 10 or 12.
                        TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + item.VoiceId));
                        if (TileToFind != null) TileToFind.Delete();  //删除此图块 
                        //删除voice对应的图片文件

                        //取得文件句柄
                        using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            //如果文件名不等于空，删除文件
                            if (myIsolatedStorage.FileExists(item.SavePath))
                            {
                                myIsolatedStorage.DeleteFile(item.SavePath);
                            }

                            // Notes without a picture have a null LinkPic and skip this step; tile
                            // images live under Shared\ShellContent, the isolated storage folder
                            // that tiles can load images from.
                            if (item.LinkPic != null)
                                if (myIsolatedStorage.FileExists("Shared\\ShellContent\\" + item.LinkPic))
                                {
                                    myIsolatedStorage.DeleteFile("Shared\\ShellContent\\" + item.LinkPic);
                                }
                        }

                    }

                    // Stages deletion of every voice row and submits it, then empties the bound
                    // collection so the list clears.
                    App.VM.DelAll(new Voice());
                    App.VM.SaveChangesToDB();
                    App.VM.ItemsVoice.Clear();

                    ///记录删除voice之后的总数
                    settings["SumVN"] = 1;
                    (ApplicationBar.MenuItems[0] as ApplicationBarMenuItem).IsEnabled = false;
                }
            };

            // This is the only menu item added, which is why MenuItems[0] above refers to it.
            ApplicationBar.MenuItems.Add(delAll);
        }

        private void lstVoice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //如果选择不为空，转到相应的页面
            Voice m = lstVoice.SelectedItem as Voice;
            // Resetting SelectedIndex to -1 lets the same note be tapped again; the
            // SelectionChanged that the reset raises has a null SelectedItem and is ignored by
            // this check.
            if (m != null)
            {
                //转到语音播放页面:id作为参数传递给语音播放页
                NavigationService.Navigate(new Uri(string.Format("/PlayPage.xaml?VoiceId=" + m.VoiceId), UriKind.Relative));
                //没有选择任何对象
                lstVoice.SelectedIndex = -1;
            }
        }

        //处理菜单项的Click事件
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Tag selects the action (1 pin, 2 edit, 3 delete), and CommandParameter carries the
            // note's VoiceId; for example, a parameter of 7 finds the note with VoiceId 7.
            MenuItem mi = sender as MenuItem;
            //通过ID来判断建立的是哪个列表项
            Voice m = App.VM.ItemsVoice.Where(x => x.VoiceId == (int)(mi.CommandParameter)).FirstOrDefault();
            //如果菜单项的Tag属性是"1"，
            //表明创建Tile
            if (mi.Tag.ToString() == "1")
            {
                //查找所有的Tile中是否已经被插入了要求的Tile
                ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + m.VoiceId));
                //如果没有被导入
                if (TileToFind == null)
                {
                    //定义一个新的StandardTileData对象（Tile的初始值）
                    StandardTileData NewTileData = new StandardTileData();
                    //设置新Tile的Logo
                    if (m.LinkPic == null)
                    {
                        // For example, with the dark theme this resolves to
                        // /Images/default_note_dark.png in the app package.
                        NewTileData.BackgroundImage = new Uri("/Images/default_note_" + App.Theme + ".png", UriKind.Relative);
                    }
                    else
                    {
                        // A picture saved by the app is read straight from isolated storage, from
                        // the same folder the delete code cleans.
                        NewTileData.BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + m.LinkPic);  //读isostore
                    }
                    //设置Tile的标题
                    NewTileData.Title = m.Title;
                    //设置Tile的数字
                    NewTileData.Count = 0;
                    //设置Tile的BackContent
                    NewTileData.BackTitle = m.Title;
                    //设置Tile反面的内容
                    NewTileData.BackContent = (m.Remarks == null) ? m.ModifyTime.ToString() : m.Remarks;
                    //创建新Tile,Tile的单击事件为转向到Item页面
                    ShellTile.Create(new Uri("/PlayPage.xaml?VoiceId=" + (mi.CommandParameter).ToString(), UriKind.Relative), NewTileData);
                }
                //如果菜单项的Tag属性是"2",
                //表明需要编辑列表项
            }
            else if (mi.Tag.ToString() == "2")
            {
                //转到页面2(DetailView)
                NavigationService.Navigate(new Uri(string.Format("/Details.xaml?VoiceId=" + m.VoiceId), UriKind.Relative));
            }
            else if (mi.Tag.ToString() == "3")
            {
                //弹出确认删除的对话框
                var r = MessageBox.Show("你确定要删除这个记事吗?", "删除", MessageBoxButton.OKCancel);
                //删除对话框
                if (r == MessageBoxResult.OK)
                {
                    //查找所有的Tile中是否已经被插入了要求的Tile
                    ShellTile TileToFind = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("VoiceId=" + m.VoiceId));
                    // Same id-suffix match as elsewhere, so only the tile for this exact note is
                    // removed.
                    if (TileToFind != null) TileToFind.Delete();  //删除此图块

                    //删除voice对应的图片文件
                    //取得文件句柄
                    using (IsolatedStorageFile myIsolatedStorage = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        //如果文件名不等于空，删除文件
                        if (myIsolatedStorage.FileExists(m.SavePath))
                        {
                            myIsolatedStorage.DeleteFile(m.SavePath);
                        }

                        if (m.LinkPic != null)
                            if (myIsolatedStorage.FileExists("Shared\\ShellContent\\" + m.LinkPic))
                            {
                                myIsolatedStorage.DeleteFile("Shared\\ShellContent\\" + m.LinkPic);
                            }
                    }

                    // The files are gone before the row is deleted and saved; Del drops the note
                    // from the bound list at once.
                    App.VM.Del(m);
                    App.VM.SaveChangesToDB();
                }
            }
        }

        //Tag筛选功能
        private void lstTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //如果选择不为空，转到相应的页面
            Tag m = lstTag.SelectedItem as Tag;
            // Same reset pattern as the notes list: the null SelectedItem raised by clearing the
            // selection is skipped.
            if (m != null)
            {
                //转到按标签筛选的页面
                NavigationService.Navigate(new Uri(string.Format("/PivotMemos.xaml?TagId=" + m.TagId), UriKind.Relative));
                //没有选择任何对象
                lstTag.SelectedIndex = -1;
            }
        }
    }
}
