/*
 * Groups one RibbonAttr per named ribbon control, so callers reach each control's state through a
 * single object. The constructor creates a separate instance for each of the fifteen properties,
 * so none starts null, though any setter can later replace or null one.
 */
namespace Custom.Ribbon
{
    public class RibbonAttributes
    {
        public RibbonAttributes()
        {
            // Each new entry starts with IsEnabled and IsVisible false and no label or icon, so
            // callers set these afterwards.
            BtnSpam = new RibbonAttr();
            BtnInfo = new RibbonAttr();
            BtnReportRequest = new RibbonAttr();
            BtnBlackList = new RibbonAttr();
            BtnWhiteList = new RibbonAttr();
            BtnArchiveShow = new RibbonAttr();
            BtnSettings = new RibbonAttr();
            BtnSendArchive = new RibbonAttr();
            BtnEncrypt = new RibbonAttr();
            BtnSign = new RibbonAttr();
            EbSearch = new RibbonAttr();
            GrpTabMail = new RibbonAttr();
            GrpNewMail = new RibbonAttr();
            MenuContext = new RibbonAttr();
            LblArchive = new RibbonAttr();
        }
        /// <summary>
        /// RibbonAttr is a class, so changes made through a returned entry show up in this object.
        /// </summary>
        public RibbonAttr BtnSpam { get; set; }
        public RibbonAttr BtnInfo { get; set; }
        public RibbonAttr BtnReportRequest { get; set; }
        public RibbonAttr BtnBlackList { get; set; }
        public RibbonAttr BtnWhiteList { get; set; }
        public RibbonAttr BtnArchiveShow { get; set; }
        public RibbonAttr BtnSettings { get; set; }
        public RibbonAttr BtnSendArchive { get; set; }
        public RibbonAttr BtnEncrypt { get; set; }
        public RibbonAttr BtnSign { get; set; }
        public RibbonAttr EbSearch { get; set; }
        public RibbonAttr GrpTabMail { get; set; }
        public RibbonAttr GrpNewMail { get; set; }
        public RibbonAttr MenuContext { get; set; }
        public RibbonAttr LblArchive { get; set; }
    }
}
