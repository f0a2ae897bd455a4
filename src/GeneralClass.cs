using System;
using System.Collections.ObjectModel;

namespace Dorleno
{
#if COPY_ELSEWHERE // this type is built from its own file
    public class DocumentCount
    {
        public int ID { get; set; } = 0;
        public string Name { get; set; } = "";
        public int RegularCount { get; set; } = 0;
        public decimal RegularAmount { get; set; } = 0;
        public int DraftCount { get; set; } = 0;
        public decimal DraftAmount { get; set; } = 0;
        public int TemplateCount { get; set; } = 0;
        public decimal TemplateAmount { get; set; } = 0;
        public int DeletedCount { get; set; } = 0;
        public decimal DeletedAmount { get; set; } = 0;
        public int PendingCount { get; set; } = 0;
        public decimal PendingAmount { get; set; } = 0;
    }
#endif

    public class GeneralClass
    {
        public int ID { get; set; } = 0;
        public string Type { get; set; } = "";
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        public string Unit { get; set; } = "";
        public string Extension { get; set; } = "";
        public string Date { get; set; } = "";
        public string Size { get; set; } = "";
        public string Description { get; set; } = "";
        public string Application { get; set; } = "";
        public int GeneralId { get; set; } = 0;
        public int Count { get; set; } = 0;
        public decimal Quantity { get; set; } = 0;
        public decimal Sales { get; set; } = 0;
        public decimal Cost { get; set; } = 0;
        public decimal Margin { get; set; } = 0;
        public decimal Percent { get; set; } = 0;
        public string Counted { get; set; } = "N";
        public string AmountString { get; set; } = "";
        public string PercentString { get; set; } = "";
        public int Document { get; set; } = 0;
        public string Confirm { get; set; } = "N";
        public string User { get; set; } = "N";
        public string ParentName { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public int Parent { get; set; } = 0;
        public int ScanArea { get; set; } = 0;
        public DateTime GDate { get; set; } = DateTime.Now;
        public DateTime? GeneralDate { get; set; } 
        public static ObservableCollection<GeneralClass> GetApplist(string appstring)
        {
            ObservableCollection<GeneralClass> AppList = new ObservableCollection<GeneralClass>();

            if (!string.IsNullOrEmpty(appstring))
            {

                string[] list = appstring.Split("##");
                foreach (string l in list)
                {
                    string[] item = l.Split("#");
                    if (item.Length == 2)
                    {

                        bool Exist = false;
                        foreach(GeneralClass C in AppList)
                        {
                            if (C.Extension.ToLower() == item[0].ToLower())
                            { 
                                Exist = true; 
                                break; 
                            }
                        }

                        if (!Exist)
                        {
                            AppList.Add(new GeneralClass
                            {
                                Extension = item[0].ToLower(),
                                Application = (item[1].ToLower())
                            });
                        }
                    }

                }
            }
            
            return AppList;
        }
    }
}
