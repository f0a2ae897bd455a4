/*
 * Turns a user's plain-language request into a read-only SQL query through an external chat model
 * and shows the rows it returns in a grid. On load, the window reads view and column metadata from
 * the database into a text schema, along with document-type names, and reads a hash-checked prompt
 * file holding a template and sample questions. GetPrompt fills the template's placeholders from
 * that shared state. The result is sent to OpenAI or Gemini, depending on the provider setting.
 * The model's JSON reply is unwrapped to its "query" value, screened by ValidateQuery, and run
 * inside a transaction that is rolled back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.QuickReports
{
	public partial class AIReport : Window
	{
		/// <summary>
		/// Markdown description of every view and its columns built by GetSchemaAsync; it replaces
		/// the "DatabaseSchema" placeholder in the prompt template.
		/// </summary>
		public string dbSchema = "";

		public string documents = "";

		/// <summary>
		/// Document-type names joined as "A, B or C"; they fill the "DocumentTypes" placeholder.
		/// </summary>
		public string documentTypes = "";
		/// <summary>
		/// Names of the documents with IDs 7 to 9, comma-joined; they fill the "SaleTypes"
		/// placeholder.
		/// </summary>
		public string saleTypes = "";

		/// <summary>
		/// Separator between the hash and the Base64 body in the prompt file; qtoken separates the
		/// template from the sample questions in the decoded text.
		/// </summary>
		public string token = "1962";
		public string qtoken = "{Questions}";

		public string prompttemplate = "";
		public string questions = "";

		/// <summary>
		/// Set only at the end of a successful load, so SelectSample ignores selection changes that
		/// fire while the sample list is being filled.
		/// </summary>
		private bool started = false;
		/// <summary>
		/// Sample questions in the same order as the Samples list, so Samples.SelectedIndex indexes
		/// straight into it.
		/// </summary>
		private List<string> lines = new List<string>();

		public AIReport()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}

		private async void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				QGrid.Rows = 12;
				QGrid.SetHeight();
				// The schema has to be built before the grid is reset and before any prompt is
				// sent, because GetPrompt reads dbSchema, documentTypes and saleTypes.
				await GetSchemaAsync(true);
				SetDefault();
				await QGrid.PaintAsync();
				// The prompt, response and query panels are shown only to administrators on a
				// machine where the file "ai.ai" exists.
				if (Settings.Global.IsAdministrator && File.Exists("ai.ai"))
				{
					EPrompt.Visibility = Visibility.Visible;
					EResponse.Visibility = Visibility.Visible;
					EQuery.Visibility = Visibility.Visible;
				}
				APIBorder.Visibility = Visibility.Collapsed;
				if (Settings.Global.IsAdministrator)
				{
					EnableControls(true);
				}
				if (String.IsNullOrEmpty(Settings.AIKey) || String.IsNullOrEmpty(Settings.AIModel))
				{
					AlertBox.MessageBoxEx("API Settings to use the AI services are incomplete !\n\nPlease click on the\nAPI Settings icon at the left bottom corner of the window\nto complete the settings before continuing.", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
				ReadPrompt();
				started = true;
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				User.Focus();
			}
		}

		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			ConfirmClosing();
		}

		private void Exit_Click(object sender, RoutedEventArgs e)
		{
			ConfirmClosing();
		}

		public void ConfirmClosing()
		{
			if (AlertBox.MessageBoxEx("Exit\n" + this.Title + " ?", "Exit", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				this.Close();
			}
			else
			{
				Query.Focus();
			}
		}

		/// <summary>
		/// Shows the busy indicator and disables the whole window grid; every StartWait is matched
		/// by StopWait in a finally block.
		/// </summary>
		private void StartWait()
		{
			Wait.Visibility = Visibility.Visible;
			Wait.StartWait();
			Message.Visibility = Visibility.Visible;
			Window_Grid.IsEnabled = false;
		}

		private void StopWait()
		{
			Wait.StopWait();
			Wait.Visibility = Visibility.Hidden;
			Message.Visibility = Visibility.Hidden;
			Window_Grid.IsEnabled = true;
		}

		/// <summary>
		/// Runs three queries on one connection: view columns, then documents, then the names of
		/// sequence numbers 1 to 17 for the help text. Only the view path (isView true) reads the
		/// TNAME/CNAME/DTYPE columns that the loop expects. Returns false when an error has already
		/// been shown.
		/// </summary>
		public async Task<bool> GetSchemaAsync(bool isView = false)
		{
			bool done = false;
			string schema = "";
			string tablename = "";
			string cname = "";
			string dtype = "";
			int precision = 0;
			int maxlength = 0;
			SqlConnection Connection = null;
			StartWait();
			try
			{
				Connection = await ConnectionString.GetConnectionAsync();
				string Sql = "SELECT SCHEMA_NAME(SCHEMA_ID) + '.' + O.NAME AS 'TABLENAME', C.NAME AS 'COLUMNNAME' FROM SYS.COLUMNS AS C INNER JOIN SYS.OBJECTS AS O ON O.OBJECT_ID = C.OBJECT_ID WHERE O.TYPE = 'U' ORDER BY O.NAME; ";
				if (isView)
				{
					Sql = "SELECT V.NAME AS TNAME, C.COLUMN_NAME CNAME, C.DATA_TYPE DTYPE, C.NUMERIC_PRECISION AS NPRECISION, C.NUMERIC_SCALE AS NSCALE, CHARACTER_MAXIMUM_LENGTH AS MAXLENGTH FROM SYS.VIEWS AS V INNER JOIN INFORMATION_SCHEMA.COLUMNS AS C ON V.NAME = C.TABLE_NAME WHERE RIGHT(V.NAME, 1) != 'V' ORDER BY V.NAME;";
				}
				SqlCommand cmd = new SqlCommand(Sql, Connection) { CommandTimeout = 0 };
				SqlDataAdapter A = new SqlDataAdapter(cmd);
				DataTable T = await AsyncSQL.GetTable(A);
				if (T.Rows.Count > 0)
				{
					// Rows are ordered by view name, so a name change starts a new section and
					// closes the previous one with its primary-key line.
					foreach (DataRow R in T.Rows)
					{
						if ((string)R["TNAME"] != tablename)
						{
							if (String.IsNullOrEmpty(tablename) == false)
							{
								schema += "\n\n**Constraints**:\n- Primary Key on `" + GetPrimaryKey(tablename) + "`";
							}
							tablename = (string)R["TNAME"];
							schema += "\n\n**Table Name**: `" + tablename + "`\n\n**Columns**:";
						}
						cname = (string)R["CNAME"];
						schema += "\n- `" + cname + "` (";
						dtype = ((string)R["DTYPE"]).ToUpper();
						// DATETIME, INT and BIGINT columns get no size. DECIMAL gets (precision,
						// scale), defaulting to 18 and 4, e.g. "`AMOUNT` (DECIMAL(18, 2))". Other
						// types get the character maximum length when present; INFORMATION_SCHEMA
						// reports -1 for max-length types.
						maxlength = (dtype == "CHAR" ? 10 : 100);
						if (dtype != "DATETIME" && dtype != "INT" && dtype.Contains("BIGINT") == false)
						{
							if (dtype == "DECIMAL")
							{
								precision = 18;
								if (R["NPRECISION"] != DBNull.Value)
								{
									// INFORMATION_SCHEMA.COLUMNS returns NUMERIC_PRECISION as
									// tinyint, which arrives as byte, so it cannot be unboxed
									// straight to int.
									if (R["NPRECISION"].GetType().Name.ToUpper() == "BYTE")
									{
										precision = (byte)R["NPRECISION"];
									}
									else
									{
										precision = (int)R["NPRECISION"];
									}
								}
								dtype += "(" + precision.ToString() + ", " + (R["NSCALE"] != DBNull.Value ? Convert.ToInt32(R["NSCALE"]) : 4).ToString() + ")";
							}
							else
							{
								if (R["MAXLENGTH"] != DBNull.Value)
								{
									maxlength = (int)R["MAXLENGTH"];
									dtype += "(" + maxlength.ToString() + ")";
								}
							}
						}
						else if (dtype == "INT" || dtype.Contains("BIGINT"))
						{
							// An integer column whose name matches the derived primary key is
							// labelled as the key in the column list as well.
							if (cname == GetPrimaryKey(tablename))
							{
								dtype = "INT , primary key";
							}
						}
						dtype += ")";
						schema += dtype;
					}
					// Closes the last view's section, which the name-change check inside the loop
					// never reaches.
					schema += "\n\n**Constraints**:\n- Primary Key on `" + GetPrimaryKey(tablename) + "`\n\n";
					dbSchema = schema;

					Sql = "SELECT *, ONEX.UDOCNAME(ID) AS UNAME FROM ONEX.DOCUMENT";
					cmd.CommandText = Sql;
					// Reuses the adapter, whose SelectCommand is cmd, after changing its text.
					T = await AsyncSQL.GetTable(A);
					string d = "";
					for (int i = 0; i < T.Rows.Count; i++)
					{
						if (T.Rows[i]["UNAME"] != DBNull.Value)
						{
							string n = (string)T.Rows[i]["UNAME"];
							// The last row is joined with " or " and the others with ", ". For
							// names A, B and C this gives "A, B or C".
							if (i == (T.Rows.Count - 1))
							{
								d += " or " + n;
							}
							else
							{
								d += (i == 0 ? "" : ", ") + n;
							}
							// ID 7 starts the list without a comma, so IDs 7, 8 and 9 give "n7,
							// n8, n9".
							if ((int)T.Rows[i]["ID"] >= 7 && (int)T.Rows[i]["ID"] <= 9)
							{
								saleTypes += ((int)T.Rows[i]["ID"] == 7 ? "" : ", ") + n;
							}
						}
					}
					documentTypes = d;

					string htext = "Please phrase your words\nsimilar to the Samples to get better results.\nRephrase your input and try again\nif you do not get the desired response.\n\nUse Code instead of Name when you need\ninformation about a specific item or account\nto avoid ambiguity.\n\nLogically grouping accounts and items under\nAccount Groups and Categories respectively\nwill improve the quality of the results returned.\nAdd more of them if needed.\n\nIf you mention a transaction type in your input\nit should always be one among the following\n(case-insensitive) preferably in single quotes.\n";
					Sql = "select S.SNO, ONEX.UDOCNAME(S.SNO) AS NAME FROM ONEX.NSEQUENCE(1, 17) AS S;";
					cmd.CommandText = Sql;
					T = await AsyncSQL.GetTable(A);
					for (int i = 0; i < T.Rows.Count; i++)
					{
						if (String.IsNullOrEmpty(T.Rows[i]["NAME"] as string) == false)
						{
							htext += "\n" + ((string)T.Rows[i]["NAME"]);
						}
					}
					this.Help.Text = htext;
					done = true;
				}
				else
				{
					throw new DorlenoException("Could not read data structure !");
				}
			}
			catch (Exception ex)
			{
				done = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			return done;
		}

		/// <summary>
		/// Derives a key column name from a plural view name. "IES" becomes "Y" (CATEGORIES →
		/// CATEGORY), a trailing "ES" is dropped (CLASSES → CLASS), and otherwise the last
		/// character is dropped (ITEMS → ITEM).
		/// </summary>
		public string GetPrimaryKey(string tablename)
		{
			string pk = "";
			if (tablename.Substring(tablename.Length - 3) == "IES")
			{
				pk = tablename.Substring(0, tablename.Length - 3) + "Y";
			}
			else if (tablename.Substring(tablename.Length - 2) == "ES")
			{
				pk = tablename.Substring(0, tablename.Length - 2);
			}
			else
			{
				pk = tablename.Substring(0, tablename.Length - 1);
			}
			// These names end in "ES" but only an "S" should be removed; the general rule would
			// give ROUT or PAYABL, so they are set explicitly.
			if (tablename == "ROUTES")
			{
				pk = "ROUTE";
			}
			if (tablename == "PAYABLES")
			{
				pk = "PAYABLE";
			}
			if (tablename == "RECEIVABLES")
			{
				pk = "RECEIVABLE";
			}
			if (tablename == "ACCOUNTBALANCES")
			{
				pk = "ACCOUNTBALANCE";
			}
			if (tablename == "ITEMBALANCES")
			{
				pk = "ITEMBALANCE";
			}
			if (tablename == "BATCHBALANCES")
			{
				pk = "BATCHBALANCE";
			}
			return pk;
		}

		/// <summary>
		/// Always returns true; failures are reported through ExceptionMessage instead.
		/// </summary>
		public async Task<bool> ExecQueryAsync(string sql)
		{
			SqlConnection Connection = null;
			StartWait();
			try
			{
				// The query is screened again here, not only when it is generated, because this
				// method takes any SQL string.
				ValidateQuery(sql);
				Connection = await ConnectionString.GetConnectionAsync();
				// The statement runs inside a transaction that is rolled back as soon as the rows
				// are read, so any change it makes is undone.
				using (SqlTransaction tx = Connection.BeginTransaction())
				{
					SqlCommand cmd = new SqlCommand(sql, Connection, tx) { CommandTimeout = 0 };
					SqlDataAdapter a = new SqlDataAdapter(cmd);
					QGrid.T = await AsyncSQL.GetTable(a);
					tx.Rollback();
				}
				if (QGrid.T == null)
				{
					SetDefault();
				}
				Status.Text = "Success, " + QGrid.T.Rows.Count.ToString() + " row(s) returned.";
				await QGrid.PaintAsync();
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			return true;
		}

		/// <summary>
		/// Sends the filled prompt as the system message and the user text as the user message. It
		/// expects the reply content to be JSON carrying a "query" property. Returns true only when
		/// a non-empty query passes ValidateQuery and is placed in the Query box.
		/// </summary>
		public async Task<bool> GenerateOpenAISqlQuery(string prompt)
		{
			bool done = false;
			string txt = "";
			try
			{
				StartWait();
				string apiUrl = "https://api.openai.com/v1/chat/completions";

				var requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(new
				{
					model = Settings.AIModel,
					messages = new[]
					{
						new { role = "system", content = GetPrompt() },
						new { role = "user", content = prompt }
					},
					max_tokens = 5000,
					temperature = 0.5,
				});

				using HttpClient httpClient = new HttpClient();
				var requestMessage = new HttpRequestMessage(HttpMethod.Post, apiUrl)
				{
					Content = new StringContent(requestBody, Encoding.UTF8, "application/json")
				};
				requestMessage.Headers.Add("Authorization", $"Bearer {Settings.AIKey}");

				using var response = await httpClient.SendAsync(requestMessage);
				response.EnsureSuccessStatusCode();
				string jsonResponse = await response.Content.ReadAsStringAsync();
				// The full prompt and the raw JSON are copied to the panels that only
				// administrators can see.
				Prompt.Text = GetPrompt();
				Response.Text = jsonResponse;
				dynamic responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);
				txt = responseObject.choices[0].message.content.ToString().Trim();
				// If the reply content has no closing brace, one is appended so the content can
				// still be parsed as JSON.
				if (txt.IndexOf('}') < 0)
				{
					txt = txt + '}';
				}
				dynamic queryObject = Newtonsoft.Json.JsonConvert.DeserializeObject(txt);
				txt = queryObject.query.ToString();
				txt = ValidateQuery(txt);
				Query.Text = txt;
				if (txt.Length > 0)
				{
					done = true;
				}
			}
			catch (Exception ex)
			{
				done = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				StopWait();
			}
			return done;
		}

		/// <summary>
		/// Gemini has no separate system role here, so the template and the user text are joined
		/// into one user message. The key goes in the query string rather than a header.
		/// </summary>
		public async Task<bool> GenerateGeminiSqlQuery(string prompt)
		{
			bool done = false;
			string txt = "";
			try
			{
				StartWait();
				var apiUrl = "https://generativelanguage.googleapis.com/v1beta/models/" + Settings.AIModel + ":generateContent";

				var requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(new
				{
					contents = new[]
					{
						new
						{
							role = "user",
							parts = new[]
							{
								new
								{
									text = GetPrompt() + "\n" + prompt
								}
							}
						},
					}
				});

				using HttpClient httpClient = new HttpClient();
				var requestMessage = new HttpRequestMessage(HttpMethod.Post, apiUrl + "?key=" + Settings.AIKey)
				{
					Content = new StringContent(requestBody, Encoding.UTF8, "application/json")
				};

				using var response = await httpClient.SendAsync(requestMessage);
				response.EnsureSuccessStatusCode();
				string jsonResponse = await response.Content.ReadAsStringAsync();
				Prompt.Text = GetPrompt();
				Response.Text = jsonResponse;
				dynamic responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject(jsonResponse);
				txt = responseObject.candidates[0].content.parts[0].text.ToString();
				// Strips backticks, the word "json" and newlines so that a fenced code block in
				// the reply is reduced to bare JSON before parsing.
				txt = txt.Replace("`", "").Replace("json", "").Replace("\n", "");
				responseObject = Newtonsoft.Json.JsonConvert.DeserializeObject(txt);
				txt = responseObject.query.ToString();
				txt = ValidateQuery(txt);
				Query.Text = txt;
				if (txt.Length > 0)
				{
					done = true;
				}
			}
			catch (Exception ex)
			{
				done = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				StopWait();
			}
			return done;
		}

		/// <summary>
		/// Lower-cases and trims the query. It throws when the query is empty or contains any
		/// listed keyword anywhere, even inside a longer word or a string literal. For example,
		/// "select * from itemsview" is rejected because it contains "view".
		/// </summary>
		public string ValidateQuery(string query)
		{
			query = query.ToLower().Trim();
			if (String.IsNullOrEmpty(query) || query.Contains("create") || query.Contains("insert") || query.Contains("update") || query.Contains("drop") || query.Contains("delete") || query.Contains("alter") || query.Contains("onex") || query.Contains("database") || query.Contains("table") || query.Contains("procedure") || query.Contains("function") || query.Contains("sys") || query.Contains("object_id") || query.Contains("view") || query.Contains("schema") || query.Contains("exec") || query.Contains("xp_"))
			{
				query = "SELECT 1;";
				throw new DorlenoException("Please rephrase\nyour input and try again !");
			}
			return query;
		}

		/// <summary>
		/// Replaces the grid's table with a single "Result" column holding "(None)". It is used at
		/// start-up, before each new request, and when a query returns no table.
		/// </summary>
		public void SetDefault()
		{
			QGrid.T = new DataTable();
			DataColumn dc = new DataColumn("Result", typeof(string));
			QGrid.T.Columns.Add(dc);
			DataRow dr = QGrid.T.NewRow();
			dr["Result"] = "(None)";
			QGrid.T.Rows.Add(dr);
		}

		/// <summary>
		/// Placeholders appear in the template with their double quotes, and the quotes are
		/// replaced along with the name.
		/// </summary>
		public string GetPrompt()
		{
			return prompttemplate.Replace("\"DatabaseSchema\"", dbSchema).Replace("\"DocumentTypes\"", documentTypes).Replace("\"SaleTypes\"", saleTypes);
		}

		/// <summary>
		/// Clears the previous prompt, response, query and grid before asking the model. The query
		/// runs only when generation succeeded and produced text.
		/// </summary>
		private async void Get_Query(object sender, MouseButtonEventArgs e)
		{
			string userinput = User.Text.Trim();
			if (userinput.Length > 0)
			{
				try
				{
					Prompt.Text = "";
					Response.Text = "";
					Query.Text = "";
					Status.Text = "";
					SetDefault();
					await QGrid.PaintAsync();
					bool isok = false;
					// "O" selects OpenAI; any other value, including an empty setting, selects
					// Gemini.
					if (Settings.AIProvider == "O")
					{
						isok = await GenerateOpenAISqlQuery(userinput);
					}
					else
					{
						isok = await GenerateGeminiSqlQuery(userinput);
					}
					if (isok && Query.Text.Length > 0)
					{
						ExecQueryAsync(Query.Text);
					}
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
			}
			else
			{
				AlertBox.MessageBoxEx("Please enter your request !", this.Title, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			User.Focus();
		}

		private void API_Cancel(object sender, RoutedEventArgs e)
		{
			APIBorder.Visibility = Visibility.Collapsed;
			User.Focus();
		}

		/// <summary>
		/// Stores the provider, key and model through a stored procedure. The in-memory Settings
		/// and the form are updated only after that call succeeds, so a failed save leaves the
		/// current settings in force.
		/// </summary>
		private async Task<bool> SaveAsync()
		{
			bool done = false;
			SqlConnection Connection = null;
			try
			{
				StartWait();
				string Sql = "EXEC ONEX.AIAPISAVE @OPERATOR, @SESSION, @PROVIDER, @KEY, @MODEL; ";
				Connection = await ConnectionString.GetConnectionAsync();
				SqlCommand cmd = new SqlCommand(Sql, Connection) { CommandTimeout = 0 };
				cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
				// Combo index 0 maps to "G" and index 1 to "O"; API_Settings uses the same mapping
				// in reverse.
				cmd.Parameters.AddWithValue("@PROVIDER", Provider.SelectedIndex == 0 ? "G" : "O");
				cmd.Parameters.AddWithValue("@KEY", Key.Text.Trim());
				cmd.Parameters.AddWithValue("@MODEL", Model.Text.Trim());
				await cmd.ExecuteNonQueryAsync();
				done = true;
			}
			catch (Exception ex)
			{
				done = false;
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				ConnectionString.CloseConnection(Connection);
				StopWait();
			}
			if (done)
			{
				Settings.AIProvider = Provider.SelectedIndex == 0 ? "G" : "O";
				Settings.AIKey = Key.Text.Trim();
				Settings.AIModel = Model.Text.Trim();
				APIBorder.Visibility = Visibility.Collapsed;
				User.Focus();
			}
			return done;
		}

		private void API_Settings(object sender, MouseButtonEventArgs e)
		{
			if (Settings.Global.IsAdministrator)
			{
				Provider.SelectedIndex = (Settings.AIProvider == "O" ? 1 : 0);
				Key.Text = Settings.AIKey;
				Model.Text = Settings.AIModel;
				APIBorder.Visibility = Visibility.Visible;
			}
			else
			{
				AlertBox.MessageBoxEx("Access Denied !", "Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			SaveAsync();
		}

		private void EnableControls(bool isvisible)
		{
			this.Key.Visibility = isvisible ? Visibility.Visible : Visibility.Hidden;
			this.Model.Visibility = isvisible ? Visibility.Visible : Visibility.Hidden;
		}

		/// <summary>
		/// Writes "Prompt.AI" in the format ReadPrompt expects: a hash of the Base64 text, then
		/// token, then the Base64 text itself.
		/// </summary>
		private void File_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string fpath = @"C:\DATA\PROJECTS\PROJECTS\OTHERS\PROMPT.TXT";
				if (File.Exists(fpath))
				{
					string text = Utility.StringToBase64String(File.ReadAllText(fpath));
					text = Utility.ComputeHash(text) + token + text;
					File.WriteAllText("Prompt.AI", text);
				}
				else
				{
					throw new DorlenoException("File not found !");
				}
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, this.Title);
			}
		}

		/// <summary>
		/// Accepts the file only when token follows a non-empty prefix that equals the hash of the
		/// remaining text. After decoding, the text before qtoken becomes the template and each
		/// non-blank line after it becomes a sample. If qtoken is absent, Substring throws and the
		/// error is shown like any other.
		/// </summary>
		public void ReadPrompt()
		{
			try
			{
				string fpath = "Prompt.AI";
				if (File.Exists(fpath))
				{
					bool isok = false;
					string text = File.ReadAllText(fpath);
					// The first occurrence of token is taken as the separator.
					int i = text.IndexOf(token);
					if (i > 0)
					{
						string md5 = text.Substring(0, i);
						text = text.Substring(i + token.Length);
						if (md5 == Utility.ComputeHash(text))
						{
							text = Utility.Base64StringToString(text);
							i = text.IndexOf(qtoken);
							prompttemplate = text.Substring(0, i);
							this.Prompt.Text = prompttemplate;
							questions = text.Substring(i + qtoken.Length);
							using (StringReader sr = new StringReader(questions))
							{
								string line;
								while ((line = sr.ReadLine()) != null)
								{
									if (!String.IsNullOrEmpty(line))
									{
										lines.Add(line);
									}
								}
								this.Samples.ItemsSource = lines.ToArray();
							}
							isok = true;
						}
					}
					if (!isok)
					{
						throw new DorlenoException("File " + fpath + "\nis not valid !");
					}
				}
				else
				{
					throw new DorlenoException("File " + fpath + "\nis not found !");
				}
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, this.Title);
			}
		}

		private void List_Click(object sender, MouseButtonEventArgs e)
		{
			// Toggles the sample list between visible and collapsed on each click.
			SamplePanel.Visibility = SamplePanel.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
		}

		private void Change_Query(object sender, SelectionChangedEventArgs e)
		{
			SelectSample();
		}

		/// <summary>
		/// Copies the chosen sample into the input box once loading has finished; the focus moves
		/// back to the input either way.
		/// </summary>
		private void SelectSample()
		{
			if (started && lines.Count > 0 && Samples.SelectedIndex >= 0)
			{
				User.Text = lines[Samples.SelectedIndex];
			}
			this.User.Focus();
		}

		/// <summary>
		/// Enter in the sample list chooses the highlighted sample, just as a selection change
		/// does.
		/// </summary>
		private void Sample_Down(object sender, KeyEventArgs e)
		{
			if (e.Key == System.Windows.Input.Key.Enter)
			{
				SelectSample();
			}
		}
	}
}
