/*
 * Shows a product's stored pictures and text descriptions, loaded by two database queries into two
 * lists whose selections drive the image and text panes. On load the window binds empty
 * collections to the two combo boxes, then GetDataAsync covers and disables the window with the
 * busy indicator. It fills descriptions first and images second over one connection, and always
 * closes the connection and re-enables the window. Started stays false while loading, so selection
 * events raised by filling the lists are ignored.
 */
using System;using System.Collections.ObjectModel;using System.Data;using Microsoft.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;using System.Threading.Tasks;using System.Windows;using System.Windows.Controls;using System.Windows.Media.Imaging;
namespace Dorleno.Documents{public partial class GDMShow:Window{public IOParams Params;public GenBox G;private bool Started;private ObservableCollection<GeneralClass> Images;private ObservableCollection<GeneralClass> Descriptions;public GDMShow(){InitializeComponent();CommonProperties.SetWindowProperties(this);}private void Window_Loaded(object sender,RoutedEventArgs e){try{Caption.Text=this.Params.GoodsName;Images=new ObservableCollection<GeneralClass>();ImageList.ItemsSource=Images;Descriptions=new ObservableCollection<GeneralClass>();DecList.ItemsSource=Descriptions;}catch(Exception ex) {this.Invalidate();ExceptionMessage.ShowError(ex,Title);}this.GetDataAsync();}private void Close_Click(object sender,RoutedEventArgs e){Close();}private void StartWait(){this.Message.Visibility=Visibility.Visible;this.Wait.StartWait();IsEnabled=false;}private void StopWait(){this.Wait.StopWait();this.Message.Visibility=Visibility.Hidden;IsEnabled=true;}public async Task<bool> GetDataAsync(){var ret=false;SqlConnection connection=null;try{StartWait();Started=false;
#region Description
// The 'Default' entry is the long text from GOODSINFO, and GOODSDECIMG rows of type 'D' are added
// to it; UNION also drops duplicate header/text pairs. A NULL in either column fails the string
// cast and aborts the whole load into the catch. A timeout of 0 lets the query run without a time
// limit.
string sql= "SELECT 'Default' AS HEADER, "+"I.LONGTEXT AS DECIMG "+"FROM ONEX.GOODSINFO AS I "+"WHERE GOODS = @GOODS "+"UNION "+"SELECT HEADER, DECIMG "+"FROM ONEX.GOODSDECIMG "+"WHERE TYPE = 'D' AND GOODS = @GOODS;";connection=await ConnectionString.GetConnectionAsync();var command=new SqlCommand(sql,connection);command.CommandTimeout=0;command.Parameters.AddWithValue("@GOODS",this.Params.Goods);var table=await AsyncSQL.GetTable(new SqlDataAdapter(command));foreach(DataRow row in table.Rows) {var item=new GeneralClass();item.Name=(string)row["HEADER"];item.Description=(string)row["DECIMG"];Descriptions.Add(item);}
#endregion
#region Images
// The same command is reused, so its parameters are cleared before @GOODS is added again. The
// 'Default' image is GOODS.PICTURE matched on ID, plus type 'I' rows, and each DECIMG value is
// later passed to Utility.GetImage.
sql= "SELECT 'Default' AS HEADER, "+"G.PICTURE AS DECIMG "+"FROM ONEX.GOODS AS G "+"WHERE ID = @GOODS "+"UNION "+"SELECT HEADER, DECIMG "+"FROM ONEX.GOODSDECIMG "+"WHERE TYPE = 'I' AND GOODS = @GOODS;";command.CommandText=sql;command.Parameters.Clear();command.Parameters.AddWithValue("@GOODS",this.Params.Goods);table=await AsyncSQL.GetTable(new SqlDataAdapter(command));foreach(DataRow row in table.Rows) {var item=new GeneralClass();item.Name=(string)row["HEADER"];item.Description=(string)row["DECIMG"];Images.Add(item);}
#endregion
#region Complete
// Reached only when both queries succeeded. After the finally block, the first entry of each
// non-empty list is then selected and shown directly, because Started is still false and the
// change handlers skip it. Started becomes true afterwards even when loading failed.
ret=true;
#endregion
}catch(Exception ex) {ret=false;ExceptionMessage.ShowError(ex,Title);}finally {ConnectionString.CloseConnection(connection);StopWait();}if(ret) {if(this.Images.Count>0) {ImageList.SelectedIndex=0;this.ChangeImage();}if(this.Descriptions.Count>0) {DecList.SelectedIndex=0;this.ChangeDescription();}}Started=true;return ret;}private void Image_Changed(object sender,SelectionChangedEventArgs e){if(Started)ChangeImage();}private void ChangeImage(){if(Images.Count>0)this.ShowImage(Images[ImageList.SelectedIndex].Description);}private void Description_Changed(object sender,SelectionChangedEventArgs e){if(Started)ChangeDescription();}private void ChangeDescription(){if(Descriptions.Count>0)Description.Text=Descriptions[DecList.SelectedIndex].Description;}private void ShowImage(string Url){try{ImageBox.Source=Utility.GetImage(Url);}catch(Exception ex) {ExceptionMessage.ShowError(ex,Title);}}}}
