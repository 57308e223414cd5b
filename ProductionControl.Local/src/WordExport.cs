/*
 * Builds a Word (.docx) package for an inspection act, or a blank template, with LINQ to XML and
 * writes it as a zip archive. SaveDocument normalizes the act, then BuildBody assembles the body
 * in order: the approval block and header fields, section 1 (the violation table in its own
 * section), then section 2 (findings), section 3 (proposals) and the signatures. Images are added
 * to a shared WordMedia list while the violation table is built, and WritePackage reads that list
 * to write the relationships and JPEG entries. The body must therefore be fully built before the
 * package is written.
 */
using System; using System.Collections.Generic; using System.IO; using System.IO.Compression; using System.Linq; using System.Xml.Linq; namespace ProductionControl.Local {
 /// <summary>
 /// Standard Office Open XML namespace URIs: the main document, relationships, DrawingML inline
 /// wrapping, DrawingML core and the picture schema.
 /// </summary>
 public static class WordExport { internal static readonly XNamespace W="http://schemas.openxmlformats.org/wordprocessingml/2006/main", R="http://schemas.openxmlformats.org/officeDocument/2006/relationships", WP="http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing", A="http://schemas.openxmlformats.org/drawingml/2006/main", PIC="http://schemas.openxmlformats.org/drawingml/2006/picture";
 /// <summary>
 /// Returns a one-row, two-cell table with the "СОГЛАСОВАНО" column on the left and "УТВЕРЖДАЮ" on
 /// the right, or null when neither column is shown, in which case AddHeader skips it.
 /// </summary>
 static XElement BuildApprovals(Act act,bool template){
  // In template mode both columns are built whatever the Show flags say, and ApprovalColumn's
  // template branch fills each with one underscore signer.
  var agreementSigners=template||act.ShowAgreement?ApprovalColumn(act.AgreementSigners,"СОГЛАСОВАНО",template):new List<XElement>();
  var approvalSigners=template||act.ShowApproval?ApprovalColumn(act.ApprovalSigners,"УТВЕРЖДАЮ",template):new List<XElement>();
  // Falls back to the single AgreedBy/AgreedPosition fields when the signer list yields nothing
  // printable; the same pattern follows for the approval side.
  if(!template&&agreementSigners.Count==0&&act.ShowAgreement&&(!string.IsNullOrWhiteSpace(act.AgreedBy)||!string.IsNullOrWhiteSpace(act.AgreedPosition)))agreementSigners=ApprovalColumn(new[]{new ActSignatory{FullName=act.AgreedBy,Position=act.AgreedPosition}},"СОГЛАСОВАНО",false);
  if(!template&&approvalSigners.Count==0&&act.ShowApproval&&(!string.IsNullOrWhiteSpace(act.ApprovedBy)||!string.IsNullOrWhiteSpace(act.ApprovedPosition)))approvalSigners=ApprovalColumn(new[]{new ActSignatory{FullName=act.ApprovedBy,Position=act.ApprovedPosition}},"УТВЕРЖДАЮ",false);
  // A column that is shown but still has no signer gets one blank underscore block, so it can be
  // filled in by hand.
  if(agreementSigners.Count==0&&act.ShowAgreement)agreementSigners=ApprovalColumn(null,"СОГЛАСОВАНО",true);
  if(approvalSigners.Count==0&&act.ShowApproval)approvalSigners=ApprovalColumn(null,"УТВЕРЖДАЮ",true);
  if(agreementSigners.Count+approvalSigners.Count==0)return null;
  // A hidden column still becomes an empty paragraph, because a WordprocessingML table cell must
  // contain at least one block element.
  if(agreementSigners.Count==0)agreementSigners.Add(P(""));
  if(approvalSigners.Count==0)approvalSigners.Add(P(""));
  // Two columns of 4819 twips make 9638, the same width as the portrait violation table.
  var t=WordTable.Create(new[]{4819,4819},false);
  var agreement=WordTable.Cell(4819,agreementSigners,tall:1);var approval=WordTable.Cell(4819,approvalSigners,tall:1);
  // These calls assume WordTable.Cell always emits tcPr with a vAlign child; without one, Element
  // returns null and this line throws.
  agreement.Element(W+"tcPr").Element(W+"vAlign").SetAttributeValue(W+"val","top");approval.Element(W+"tcPr").Element(W+"vAlign").SetAttributeValue(W+"val","top");
  t.Add(new XElement(W+"tr",agreement,approval));
  return t;
 }        
 /// <summary>
 /// Keeps only non-null signers with at least one non-blank FullName, Position, Organization or
 /// Date, then emits a stacked block for each one.
 /// </summary>
 static List<XElement> ApprovalColumn(IEnumerable<ActSignatory> signers,string label,bool template){var result=new List<XElement>();var people=(signers??Enumerable.Empty<ActSignatory>()).Where(signer=>signer!=null&&new[]{signer.FullName,signer.Position,signer.Organization,signer.Date}.Any(value=>!string.IsNullOrWhiteSpace(value))).ToList();
 if(template)people=new List<ActSignatory>{new ActSignatory{Position="________________________",FullName="________________",Date="________________"}};
 // Each block is the bold label, then Position and Organization if present, then the signature
 // line with the name, then an optional date and a tiny spacer. keepNext chains the lines so a
 // block does not split across pages, and it is off on the last text line. Example: a signer with
 // only Position and FullName gives label, position, signature line and spacer, four paragraphs in
 // all.
 foreach(var person in people){result.Add(P(label,true,keepNext:true));foreach(var line in new[]{person.Position,person.Organization}.Where(value=>!string.IsNullOrWhiteSpace(value)))result.Add(P(line,size:22,keepNext:true));result.Add(P("____________  "+(person.FullName??""),size:22,keepNext:!string.IsNullOrWhiteSpace(person.Date)));if(!string.IsNullOrWhiteSpace(person.Date))result.Add(P(person.Date,size:22));result.Add(P("",size:8));}return result;}
        /// <summary>
        /// Conclusions, proposals and signatures are built into their own list before the violation
        /// table, because their count decides whether a second section break is needed. Rows come
        /// through LegacyBridge and are kept only when WordRowContent.HasContent is true for them.
        /// </summary>
        static List<XElement> BuildBody(Act act,List<WordMedia> media,bool template){var items=new List<XElement>();AddHeader(act,items,template);var rows=act.Rows==null?new List<ActRow>():LegacyBridge.Rows(act).Where(row=>WordRowContent.HasContent(row,act.RiskEnabled)).ToList();var wideViolationPage=true;var conclusionsAndProposals=new List<XElement>();AddFindings(act,conclusionsAndProposals,template);AddProposals(act,conclusionsAndProposals,template);AddSignatures(act,conclusionsAndProposals,template);if(wideViolationPage)items.Add(WordSections.Break(false));
 items.Add(P("1. НАРУШЕНИЯ, ВЫЯВЛЕННЫЕ В ХОДЕ ПРОВЕРКИ",true,"center",keepNext:true));items.Add(BuildViolationTable(act,rows,media,template,wideViolationPage));
 // The break back out of the wide section is added only when something follows the table.
 if(wideViolationPage&&conclusionsAndProposals.Count>0)items.Add(WordSections.Break(true));
 // Final section properties. The flag is true only when the violation table's section is also the
 // last one in the document.
 items.AddRange(conclusionsAndProposals);items.Add(WordSections.Properties(wideViolationPage&&conclusionsAndProposals.Count==0));return items;}
        /// <summary>
        /// Joins the trimmed non-blank values with ", ", or returns an underscore line for
        /// handwriting when all are blank. Example: Blank("12", " ") gives "12" and Blank(null)
        /// gives the underscores.
        /// </summary>
        static string Blank(params string[] values){var value=string.Join(", ",values.Where(item=>!string.IsNullOrWhiteSpace(item)).Select(item=>item.Trim()));return value.Length>0?value:"____________________________";}
        static void AddCommissionBlocks(Act act,List<XElement> body,bool signatures){
         // Only commissions with non-blank Members are kept; blank or null groups are dropped.
         var commissions=act.Commissions==null?new List<Commission>():act.Commissions.Where(group=>group!=null&&!string.IsNullOrWhiteSpace(group.Members)).ToList();
         // The legacy Commissioners string is used only when the Commissions collection is null,
         // not when it is merely empty.
         if(act.Commissions==null&&!string.IsNullOrWhiteSpace(act.Commissioners))commissions.Add(new Commission{Members=act.Commissioners});
         // Members are split on ';', CR and LF and then trimmed. Example: "Иванов;
         // Петров\nСидоров" gives three members.
         var members=commissions.SelectMany(group=>(group.Members??"").Split(new[]{';','\r','\n'},StringSplitOptions.RemoveEmptyEntries)).Select(value=>value.Trim()).Where(value=>value.Length>0).ToList();
         if(members.Count==0){
                    // With no members at all, two blank signature rows still appear under the
                    // heading.
                    if(signatures){body.Add(P("Подписи проверяющих:",true,keepNext:true));body.Add(WordSignatureTable.Build(new[]{new ActSignatory(),new ActSignatory()},empty:false));}
                } else {
                    if(!signatures){if(commissions.Count>1)body.Add(P("Проверяющие комиссии:",true,size:26,keepNext:true));else if(members.Count>1)body.Add(P("Комиссия в составе:",size:26,keepNext:true));else body.Add(P("Проверяющий: "+members[0]));
                        if(commissions.Count>1||members.Count>1)foreach(var group in commissions){var groupMembers=(group.Members??"").Split(new[]{';','\r','\n'},StringSplitOptions.RemoveEmptyEntries).Select(value=>value.Trim()).Where(value=>value.Length>0).ToList();
                            if(groupMembers.Count==0)continue;
                            if(!string.IsNullOrWhiteSpace(group.Name)&&commissions.Count>1)body.Add(P(group.Name,true,size:26,keepNext:true));
                            foreach(var member in groupMembers)body.Add(P(member));}
                    } else {
                        // The heading depends on the case: several commissions, one commission
                        // with several members, or a single inspector.
                        body.Add(P(commissions.Count>1?"Подписи проверяющих комиссий:":members.Count>1?"Подписи председателя и членов комиссии:":"Подпись проверяющего:",true,keepNext:true));
                        // One signature row is added per member across all commissions, in input
                        // order.
                        body.Add(WordSignatureTable.Build(members.Select(member=>new ActSignatory{FullName=member}),empty:false));
                    }}
         }
        /// <summary>
        /// A null act is rejected here; in template mode SaveTemplate supplies a fresh Act instead.
        /// </summary>
        public static void Save(Act act,string path){if(act==null)throw new ArgumentNullException("act");SaveDocument(act,path,false);}
        /// <summary>
        /// Template export skips the normalization steps and fills every section with blanks.
        /// </summary>
        public static void SaveTemplate(string path){SaveDocument(new Act(),path,true);}
        /// <summary>
        /// The act is migrated, its rows ordered and its metadata synced before BuildBody reads it.
        /// BuildBody also fills media, which the package writer below depends on.
        /// </summary>
        static void SaveDocument(Act act,string path,bool template){if(!template){ActLogicMigration.Normalize(act);RowOrder.Apply(act);MetadataSync.Apply(act);}var media=new List<WordMedia>();var document=new XDocument(new XElement(W+"document",new XAttribute(XNamespace.Xmlns+"w",W),new XAttribute(XNamespace.Xmlns+"r",R),new XElement(W+"body",BuildBody(act,media,template))));
            // leaveOpen is true, so disposing the ZipArchive writes the central directory without
            // closing the stream, which ExportFile.Write owns.
            ExportFile.Write(path,stream=>{using(var zip=new ZipArchive(stream,ZipArchiveMode.Create,true))WritePackage(zip,document,media);});
        }
            /// <summary>
            /// Builds a centered paragraph holding one inline picture. Width and Height are EMU
            /// values used for both the extent and the transform, the ids come from image.Number,
            /// and r:embed points to the relationship WritePackage creates with the same image.Id.
            /// </summary>
            static XElement Drawing(WordMedia image)=>new XElement(W+"p",new XElement(W+"pPr",new XElement(W+"ind",new XAttribute(W+"left",0),new XAttribute(W+"right",0),new XAttribute(W+"firstLine",0)),new XElement(W+"jc",new XAttribute(W+"val","center"))),new XElement(W+"r",new XElement(W+"drawing",new XElement(WP+"inline",new XAttribute("distT",0),new XAttribute("distB",0),new XAttribute("distL",0),new XAttribute("distR",0),new XElement(WP+"extent",new XAttribute("cx",image.Width),new XAttribute("cy",image.Height)),new XElement(WP+"docPr",new XAttribute("id",image.Number),new XAttribute("name","Рисунок "+image.Number)),new XElement(WP+"cNvGraphicFramePr"),new XElement(A+"graphic",new XElement(A+"graphicData",new XAttribute("uri","http://schemas.openxmlformats.org/drawingml/2006/picture"),new XElement(PIC+"pic",new XElement(PIC+"nvPicPr",new XElement(PIC+"cNvPr",new XAttribute("id",image.Number),new XAttribute("name","Фото "+image.Number)),new XElement(PIC+"cNvPicPr")),new XElement(PIC+"blipFill",new XElement(A+"blip",new XAttribute(R+"embed",image.Id)),new XElement(A+"stretch",new XElement(A+"fillRect"))),new XElement(PIC+"spPr",new XElement(A+"xfrm",new XElement(A+"off",new XAttribute("x","0"),new XAttribute("y","0")),new XElement(A+"ext",new XAttribute("cx",image.Width),new XAttribute("cy",image.Height))),new XElement(A+"prstGeom",new XAttribute("prst","rect"),new XElement(A+"avLst"))))))))));
        static void AddFindings(Act act,List<XElement> body,bool template){
            // Blank or null conclusion items are dropped before grouping.
            var items=(act.ConclusionItems??new System.Collections.ObjectModel.ObservableCollection<ActTextItem>()).Where(item=>item!=null&&!string.IsNullOrWhiteSpace(item.Text)).ToList();
            body.Add(P("2. ВЫВОДЫ КОМИССИИ:",true,"center",keepNext:true));
            body.Add(P(act.ConclusionIntroduction??"",false,"both",keepNext:!string.IsNullOrWhiteSpace(act.ConclusionIntroduction)));
          // When there are no items, the legacy Conclusions text becomes a single item with no
          // direction.
          if(items.Count==0&&!string.IsNullOrWhiteSpace(act.Conclusions))items.Add(new ActTextItem{Text=act.Conclusions});
            var t=WordTable.Create(new[]{3600,6038},false);
            // tblHeader makes this header row repeat at the top of each page the table spans.
            t.Add(new XElement(W+"tr",new XElement(W+"trPr",new XElement(W+"tblHeader")),WordTable.Cell(3600,P("Направление проверки",true,"center"))
,WordTable.Cell(6038,P("Обобщенные нарушения",true,"center"))
));
            // When there is nothing to list, one empty row with a minimum height of 800 twips
            // leaves room for handwriting.
            if(items.Count==0)t.Add(new XElement(W+"tr",new XElement(W+"trPr",new XElement(W+"trHeight",new XAttribute(W+"val",800),new XAttribute(W+"hRule","atLeast"))),WordTable.Cell(3600,P("")),WordTable.Cell(6038,P(""))));
          int directionIndex=0;
          // Items are grouped by trimmed direction caption, ignoring case. LINQ GroupBy keeps the
          // order in which each key first appears, and the key's spelling comes from the first
          // item in the group.
          foreach(var group in items.GroupBy(item=>WordDirection.Display(item.Direction).Trim(),StringComparer.OrdinalIgnoreCase)){
            var direction=group.Key;
            // Existing numbering such as "2.1. " is stripped and replaced by a running index. An
            // empty direction gets no number and uses no index. Example: "2.1.
            // Электробезопасность" as the first named group becomes "1. Электробезопасность".
            if(direction.Length>0)direction=++directionIndex+". "+System.Text.RegularExpressions.Regex.Replace(direction,@"^\d+(?:\.\d+)*\.\s*","");
            t.Add(new XElement(W+"tr",WordTable.Cell(3600,P(direction,true)),
WordTable.Cell(6038,group.Select(item=>P(WordFindingText.Display(item))
))));}
            body.Add(t);body.Add(P("",size:8));
        }
        static void AddHeader(Act act,List<XElement> body,bool template){var approvals=BuildApprovals(act,template);if(approvals!=null)body.Add(approvals);
            var heading=P("Акт проверки состояния охраны труда, промышленной безопасности и охраны окружающей среды",true,"center",28);
            // pStyle is inserted as the first child because the schema requires it to come first
            // in pPr.
            heading.Element(W+"pPr").AddFirst(new XElement(W+"pStyle",new XAttribute(W+"val","Title")));body.Add(heading);body.Add(P("№ "+Blank(act.Number)+"    от "+Blank(act.Date),false,"center"));
            var table=WordTable.Create(new[]{2600,7038},header:true);
            // Tightens the top and bottom cell margins to 60 twips; this assumes WordTable.Create
            // emitted tblCellMar with both sides.
            foreach(var side in new[]{"top","bottom"})table.Element(W+"tblPr").Element(W+"tblCellMar").Element(W+side).SetAttributeValue(W+"w",60);
            AddHeaderField(table,"Организация",act.Organization,template);AddHeaderField(table,"Подразделение",act.Division,template);
            // Each inspection object becomes "Name; Division; Ответственный: X" with blank parts
            // omitted, and objects are separated by line breaks. The Site field is used only when
            // no object produced any text.
            var objects=act.InspectionObjects==null?new List<string>():act.InspectionObjects.Where(o=>o!=null).Select(o=>string.Join("; ",new[]{o.Name,o.Division,string.IsNullOrWhiteSpace(o.Responsible)?null:"Ответственный: "+o.Responsible}.Where(value=>!string.IsNullOrWhiteSpace(value)))).Where(value=>value.Length>0).ToList();AddHeaderField(table,"Проверяемые объекты",objects.Count>0?string.Join("\n",objects):act.Site,template);AddHeaderField(table,"Вид проверки",InspectionKind.Display(act),template);AddHeaderField(table,"Проверяемые вопросы",act.InspectionDirections,template);AddHeaderField(table,"Цель проверки",act.Purpose,template);AddHeaderField(table,"Основание проверки",act.Basis,template);
            // The period prints "begin — end", or just the one date that is filled in.
            var period=string.Join(" — ",new[]{act.BeginDate,act.EndDate}.Where(value=>!string.IsNullOrWhiteSpace(value)));AddHeaderField(table,"Период проверки",period,template);AddHeaderField(table,"Ответственные за проверку",act.InspectionResponsible,template);
            // Each commission prints its name on a line above its members, and commissions are
            // separated by a blank line.
            var commissions=act.Commissions==null?new List<string>():act.Commissions.Where(group=>group!=null&&!string.IsNullOrWhiteSpace(group.Members)).Select(group=>(string.IsNullOrWhiteSpace(group.Name)?"":group.Name+"\n")+group.Members).ToList();
            // As in AddCommissionBlocks, Commissioners is used only when Commissions is null.
            AddHeaderField(table,"Проверяющий или комиссия",commissions.Count>0?string.Join("\n\n",commissions):act.Commissions==null?act.Commissioners:null,template);
            if(table.Elements(W+"tr").Any())body.Add(table);body.Add(P("",size:8));}
        /// <summary>
        /// Adds one label/value row to the header table. A null value prints as empty.
        /// </summary>
        static void AddHeaderField(XElement table,string label,string value,bool template){
            // Values shorter than 1800 characters get cantSplit, keeping the row on one page;
            // longer values may break across pages.
            var row=new XElement(W+"tr",
                (value??"").Length<1800?new XElement(W+"trPr",new XElement(W+"cantSplit"))
:null,
            WordTable.Cell(2600,P(label,true,size:22),tall:1),
            WordTable.Cell(7038,P(value??"",size:22),tall:1));
            foreach(var spacing in row.Descendants(W+"spacing")){spacing.SetAttributeValue(W+"line",240);spacing.SetAttributeValue(W+"after",0);}
            foreach(var cell in row.Elements(W+"tc"))cell.Element(W+"tcPr").Element(W+"vAlign").SetAttributeValue(W+"val","top");
            table.Add(row);}
        /// <summary>
        /// Returns null when the asset file is missing; ImageBlock then prints "Фото недоступно"
        /// and uses no image number.
        /// </summary>
        static WordMedia PrepareMedia(PhotoEntry photo,int number,int rowNumber){var file=Paths.Asset(photo.RelativePath);if(!File.Exists(file))return null;
            // Orientation is applied before the size is read, so scaling uses the adjusted
            // dimensions. The image is shrunk, never enlarged, to fit 1600×1200 pixels, painted on
            // white and re-encoded as JPEG. The pixel size is then scaled to fit a 5212080×3383280
            // EMU box with the aspect ratio kept. Example: 4000×3000 becomes 1600×1200, limit is
            // 2819.4, and the result is 4511040×3383280 EMU.
            using(var source=System.Drawing.Image.FromFile(file)){PhotoOrientation.Apply(source);var scale=Math.Min(1.0,Math.Min(1600.0/source.Width,1200.0/source.Height));var width=Math.Max(1,(int)Math.Round(source.Width*scale));var height=Math.Max(1,(int)Math.Round(source.Height*scale));using(var bitmap=new System.Drawing.Bitmap(width,height))using(var graphics=System.Drawing.Graphics.FromImage(bitmap))using(var ms=new MemoryStream()){graphics.Clear(System.Drawing.Color.White);graphics.InterpolationMode=System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;graphics.DrawImage(source,0,0,width,height);bitmap.Save(ms,System.Drawing.Imaging.ImageFormat.Jpeg);var limit=Math.Min(5212080.0/width,3383280.0/height);return new WordMedia{Id="rIdImage"+number,Bytes=ms.ToArray(),Width=(long)Math.Round(width*limit),Height=(long)Math.Round(height*limit),Number=number,RowNumber=rowNumber,Caption=photo.Caption};}}}
        /// <summary>
        /// Declares the content types for .rels, .xml and .jpeg entries plus the document and
        /// styles overrides, then the root relationship to word/document.xml. Each image
        /// relationship's Id and Target must match the drawing's r:embed and the entry name written
        /// later.
        /// </summary>
        static void WritePackage(ZipArchive zip,XDocument document,List<WordMedia> media){XNamespace ct="http://schemas.openxmlformats.org/package/2006/content-types",rels="http://schemas.openxmlformats.org/package/2006/relationships";Put(zip,"[Content_Types].xml",new XDocument(new XElement(ct+"Types",new XElement(ct+"Default",new XAttribute("Extension","rels"),new XAttribute("ContentType","application/vnd.openxmlformats-package.relationships+xml")),new XElement(ct+"Default",new XAttribute("Extension","xml"),new XAttribute("ContentType","application/xml")),new XElement(ct+"Default",new XAttribute("Extension","jpeg"),new XAttribute("ContentType","image/jpeg")),new XElement(ct+"Override",new XAttribute("PartName","/word/document.xml"),new XAttribute("ContentType","application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml")),new XElement(ct+"Override",new XAttribute("PartName","/word/styles.xml"),new XAttribute("ContentType","application/vnd.openxmlformats-officedocument.wordprocessingml.styles+xml")))).ToString());Put(zip,"_rels/.rels",new XDocument(new XElement(rels+"Relationships",new XElement(rels+"Relationship",new XAttribute("Id","rId1"),new XAttribute("Type","http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument"),new XAttribute("Target","word/document.xml")))).ToString());var relationship=new XElement(rels+"Relationships",new XElement(rels+"Relationship",new XAttribute("Id","rIdStyles"),new XAttribute("Type","http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles"),new XAttribute("Target","styles.xml")));foreach(var image in media)relationship.Add(new XElement(rels+"Relationship",new XAttribute("Id",image.Id),new XAttribute("Type","http://schemas.openxmlformats.org/officeDocument/2006/relationships/image"),new XAttribute("Target","media/image"+image.Number+".jpeg")));
            // The styles part defines Normal and a bold Title at size 32 half-points. Each image
            // is then stored under the same media/imageN.jpeg name its relationship targets.
            Put(zip,"word/_rels/document.xml.rels",new XDocument(relationship).ToString());Put(zip,"word/document.xml",document.ToString());Put(zip,"word/styles.xml",new XDocument(new XElement(W+"styles",new XAttribute(XNamespace.Xmlns+"w",W),new XElement(W+"style",new XAttribute(W+"type","paragraph"),new XAttribute(W+"default","1"),new XAttribute(W+"styleId","Normal"),new XElement(W+"name",new XAttribute(W+"val","Normal")),new XElement(W+"rPr",new XElement(W+"color",new XAttribute(W+"val","000000")))),new XElement(W+"style",new XAttribute(W+"type","paragraph"),new XAttribute(W+"styleId","Title"),new XElement(W+"name",new XAttribute(W+"val","Title")),new XElement(W+"basedOn",new XAttribute(W+"val","Normal")),new XElement(W+"rPr",new XElement(W+"b"),new XElement(W+"color",new XAttribute(W+"val","000000")),new XElement(W+"sz",new XAttribute(W+"val",32)))))).ToString());foreach(var image in media){using(var stream=zip.CreateEntry("word/media/image"+image.Number+".jpeg",CompressionLevel.Optimal).Open())stream.Write(image.Bytes,0,image.Bytes.Length);}
        }
        /// <summary>
        /// Writes the text as one zip entry through a StreamWriter, which defaults to UTF-8;
        /// disposing the writer closes the entry.
        /// </summary>
        internal static void Put(ZipArchive zip,string name,string content){using(var writer=new StreamWriter(zip.CreateEntry(name,CompressionLevel.Optimal).Open()))writer.Write(content);}
        /// <summary>
        /// Builds one paragraph with 60 twips after it and 1.15 line spacing (276 of 240). keepNext
        /// goes first and jc comes after spacing, following the schema order. Only text exactly
        /// equal to "Акт" gets the Title style.
        /// </summary>
        internal static XElement P(string text,bool bold=false,string align=null,int size=24,bool keepNext=false){var properties=new XElement(W+"pPr",new XElement(W+"spacing",new XAttribute(W+"after","60"),new XAttribute(W+"line","276"),new XAttribute(W+"lineRule","auto")));if(keepNext)properties.AddFirst(new XElement(W+"keepNext"));if(!string.IsNullOrEmpty(align))properties.Add(new XElement(W+"jc",new XAttribute(W+"val",align)));if(text=="Акт")properties.AddFirst(new XElement(W+"pStyle",new XAttribute(W+"val","Title")));
        // Size is in half-points, so 24 is 12 pt. Bold is placed right after rFonts to keep the
        // rPr child order. Each newline becomes w:br and each tab becomes w:tab inside one run,
        // and xml:space keeps edge spaces. Example: "A\tB\nC" gives t, tab, t, br, t. Null text
        // gives one empty t.
        var run=new XElement(W+"r",new XElement(W+"rPr",new XElement(W+"rFonts",new XAttribute(W+"ascii","Times New Roman"),new XAttribute(W+"hAnsi","Times New Roman"),new XAttribute(W+"eastAsia","Times New Roman")),new XElement(W+"color",new XAttribute(W+"val","000000")),new XElement(W+"sz",new XAttribute(W+"val",size))));if(bold)run.Element(W+"rPr").Element(W+"rFonts").AddAfterSelf(new XElement(W+"b"));var lines=(text??"").Replace("\r\n","\n").Replace('\r','\n').Split('\n');for(var line=0;line<lines.Length;line++){if(line>0)run.Add(new XElement(W+"br"));var parts=lines[line].Split('\t');for(var part=0;part<parts.Length;part++){if(part>0)run.Add(new XElement(W+"tab"));run.Add(new XElement(W+"t",new XAttribute(XNamespace.Xml+"space","preserve"),parts[part]));}}return new XElement(W+"p",properties,run);}     
        /// <summary>
        /// Lays out a row's photos inside the given width in twips: a two-column grid when there
        /// are several photos and the width is at least 6000, otherwise one photo under another.
        /// </summary>
        static List<XElement> PhotoCell(ActRow row,List<WordMedia> media,int rowNumber,int width){
            var photos=(row.Photos??new System.Collections.ObjectModel.ObservableCollection<PhotoEntry>()).Where(p=>p!=null).ToList();
            var result=new List<XElement>();
            if(photos.Count>1&&width>=6000){
                var table=WordTable.Create(new[]{width/2,width/2},header:false);
                for(var i=0;i<photos.Count;i+=2){
                    var cells=new List<XElement>();
                    for(var column=i;column<i+2;column++)
                        cells.Add(WordTable.Cell(width/2,column<photos.Count?ImageBlock(photos[column],media,rowNumber,width/2-180):new List<XElement>{P("")},tall:1));
                    table.Add(new XElement(W+"tr",cells));
                }
                result.Add(table);
            } else foreach(var photo in photos)result.AddRange(ImageBlock(photo,media,rowNumber,width));
            // The trailing tiny paragraph also keeps a cell valid when the row has no photos.
            result.Add(P("",size:2));
            return result;}
        /// <summary>
        /// The image number is media.Count + 1, so numbers run from 1 in insertion order and a
        /// missing file does not use one. width - 360 twips times 635 gives EMU, floored at 360
        /// twips, and the height is capped at 1800000 EMU; factor only shrinks. Example: width 3300
        /// gives 1866900 EMU, so a 4511040×3383280 image becomes 1866900 wide and about 1.40
        /// million high.
        /// </summary>
        static List<XElement> ImageBlock(PhotoEntry photo,List<WordMedia> media,int rowNumber,int width){var image=PrepareMedia(photo,media.Count+1,rowNumber);if(image==null)return new List<XElement>{P("Фото недоступно",false,size:20)};var widthLimit=width-360;var factor=Math.Min(1.0,Math.Min(Math.Max(360,widthLimit)*635.0/image.Width,1800000.0/image.Height));image.Width=(long)(image.Width*factor);image.Height=(long)(image.Height*factor);media.Add(image);return new List<XElement>{Drawing(image)};}     
        static void AddProposals(Act act,List<XElement> body,bool template){
            var items=(act.ProposalItems??new System.Collections.ObjectModel.ObservableCollection<ActTextItem>()).Where(item=>item!=null&&!string.IsNullOrWhiteSpace(item.Text)).ToList();
            body.Add(P("3. ПРЕДЛОЖЕНИЯ ПО ИТОГАМ ПРОВЕРКИ",true,"center",keepNext:true));
            body.Add(P(act.ProposalIntroduction??"",false,"both",keepNext:!string.IsNullOrWhiteSpace(act.ProposalIntroduction)));
            // With no items, the legacy Recommendations text is printed, or three empty paragraphs
            // are left for handwriting.
            if(items.Count==0&&!string.IsNullOrWhiteSpace(act.Recommendations))body.Add(P(act.Recommendations));if(items.Count==0&&string.IsNullOrWhiteSpace(act.Recommendations)){body.Add(P(""));body.Add(P(""));body.Add(P(""));}
            var proposalNumber=0;
            // Items are numbered from 1. The Responsible detail is told whether a Deadline line
            // follows, and the Text paragraph whether any detail does.
            foreach(var item in items){var details=!string.IsNullOrWhiteSpace(item.Responsible)||!string.IsNullOrWhiteSpace(item.Deadline);body.Add(WordProposalParagraph.Text(++proposalNumber,item.Text,details));if(!string.IsNullOrWhiteSpace(item.Responsible))body.Add(WordProposalParagraph.Detail("Ответственный",item.Responsible,!string.IsNullOrWhiteSpace(item.Deadline)));if(!string.IsNullOrWhiteSpace(item.Deadline))body.Add(WordProposalParagraph.Detail("Срок",item.Deadline));}}
        /// <summary>
        /// Normalizes the level and prints its caption; Critical adds a prohibition line and is
        /// bold. Low, Medium, High and Critical each get a fill color, and any other value gives an
        /// empty, unfilled cell. 2000 matches the risk column width.
        /// </summary>
        static XElement RiskCell(string value){var normalized=RiskLevels.Normalize(value);var text=normalized.Length==0?"":RiskLevels.Caption(normalized);if(normalized=="Critical")text+="\nРабота должна быть немедленно запрещена.";var background=normalized=="Low"?"D9EAD3":normalized=="Medium"?"FFF2CC":normalized=="High"?"FCE5CD":normalized=="Critical"?"F4CCCC":null;var cell=WordTable.Cell(2000,P(text,normalized=="Critical","center",21),background);cell.Element(W+"tcPr").Element(W+"vAlign").SetAttributeValue(W+"val","top");return cell;}
        /// <summary>
        /// Template mode prints two blank inspector signature rows; otherwise AddCommissionBlocks
        /// prints them. An empty acknowledgement list still gets one blank row. Each person's
        /// position, organization and name are joined into one name field, and copies and
        /// recipients fall back to underscores.
        /// </summary>
        static void AddSignatures(Act act,List<XElement> body,bool template){if(template){body.Add(P("Подписи проверяющих",true,keepNext:true));body.Add(WordSignatureTable.Build(new[]{new ActSignatory(),new ActSignatory()},empty:false));}else AddCommissionBlocks(act,body,true);var acknowledgement=(act.AcknowledgementSigners??new System.Collections.ObjectModel.ObservableCollection<ActSignatory>()).Where(person=>person!=null&&new[]{person.FullName,person.Position,person.Organization,person.Date}.Any(value=>!string.IsNullOrWhiteSpace(value))).ToList();if(acknowledgement.Count==0)acknowledgement.Add(new ActSignatory());if(acknowledgement.Count>0)body.Add(P("С актом ознакомлены",true,keepNext:true));if(acknowledgement.Count>0)body.Add(WordSignatureTable.Build(acknowledgement.Select(person=>new ActSignatory{FullName=string.Join(", ",new[]{person.Position,person.Organization,person.FullName}.Where(value=>!string.IsNullOrWhiteSpace(value))),Date=person.Date}),headings:true));body.Add(P("Количество экземпляров: "+Blank(act.Copies),false,size:22));body.Add(P("Получатели: "+Blank(act.Recipients),false,size:22));}
        /// <summary>
        /// Column widths are 600 for №, 3000 for the norm, 3500 for photos and 2000 for risk, with
        /// the description taking the rest: 6038 of 15138 when wide. In template mode, or when
        /// there are no rows and no headings, a full-width row and three 900-twip empty rows are
        /// returned instead.
        /// </summary>
        static XElement BuildViolationTable(Act act,List<ActRow> rows,List<WordMedia> media,bool template,bool wide){var norms=true;var photos=true;var risk=true;var photoWidth=3500;var tableWidth=wide?15138:9638;var widths=new List<int>{600,tableWidth-600-(norms?3000:0)-(photos?photoWidth:0)-(risk?2000:0)};var headers=new List<string>{"№","Описание нарушения"};if(norms){widths.Add(3000);headers.Add("Нормативное основание");}if(photos){widths.Add(photoWidth);headers.Add("Фотографии");}if(risk){widths.Add(2000);headers.Add("Уровень риска");}var t=WordTable.Create(widths.ToArray(),header:true);t.Add(new XElement(W+"tr",new XElement(W+"trPr",new XElement(W+"tblHeader")),headers.Select((label,index)=>WordTable.Cell(widths[index],P(label,true,"center",22),"E7E6E6"))));if(template||rows.Count==0&&ObjectHeadings.At(act,null).Count==0&&!act.ObjectHeadings.Any()){t.Add(new XElement(W+"tr",WordTable.Cell(tableWidth,P("",true,"center",22,true),"F2F2F2",widths.Count)));for(var i=1;i<=3;i++)t.Add(new XElement(W+"tr",new XElement(W+"trPr",new XElement(W+"trHeight",new XAttribute(W+"val",900),new XAttribute(W+"hRule","atLeast"))),WordTable.Cell(widths[0],P("",false,"center",22),tall:1),WordTable.Cell(widths[1],P(""),tall:1),WordTable.Cell(3000,P(""),tall:1),WordTable.Cell(photoWidth,P(""),tall:1),WordTable.Cell(2000,P(""),tall:1)));return t;}
            var rowNumber=0;
          // All of act.Rows is walked so object headings tied to filtered-out rows still appear.
          // rowNumber counts only exported rows, so numbering has no gaps.
          foreach(var row in act.Rows){
              // Headings tied to this row's Id come before it as full-width tinted rows; keepNext
              // holds each heading on the page of the row that follows.
              foreach(var heading in ObjectHeadings.At(act,row.Id))t.Add(new XElement(W+"tr",WordTable.Cell(tableWidth,P(ObjectHeadings.Caption(act,heading),true,"left",keepNext:true),"EDF5F1",widths.Count)));
              // rowNumber is also passed to PhotoCell, so each image records the printed row
              // number.
              if(!rows.Contains(row))continue;rowNumber++;var cells=new List<XElement>{WordTable.Cell(widths[0],P(rowNumber.ToString(),false,"center",22),tall:1),WordTable.Cell(widths[1],WordRowContent.Description(row,act.RiskEnabled),tall:1)};
            if(norms)cells.Add(WordTable.Cell(3000,P(row.Norm??"",size:22),tall:1));
            // Top alignment is applied only to the cells built so far; the risk cell sets its own
            // alignment.
            foreach(var cell in cells)cell.Element(W+"tcPr").Element(W+"vAlign").SetAttributeValue(W+"val","top");
            if(photos)cells.Add(WordTable.Cell(photoWidth,PhotoCell(row,media,rowNumber,photoWidth-200),tall:1));
            // With risk disabled, the cell is still added, blank and unfilled, so the column count
            // stays the same.
            if(risk)cells.Add(RiskCell(act.RiskEnabled?row.RiskLevel:""));
            // string.Join prints a null description or norm as empty text.
            var rowText=string.Join("\n",new[]{row.Description,row.Norm});
            var lines=rowText.Count(c=>c=='\n');
            // A row is kept on one page only when its text is under 1500 characters with fewer
            // than 18 line breaks, and it has at most two photos whose captions total under 400
            // characters. Larger rows may split across pages.
            var smallDescription=rowText.Length<1500&&lines<18;
            var smallPhotos=(row.Photos==null||row.Photos.Count<=2)&&(row.Photos==null?0:row.Photos.Sum(p=>p==null?0:(p.Caption??"").Length))<400;
            var tightRow=smallDescription&&smallPhotos;
            t.Add(new XElement(W+"tr",tightRow?new XElement(W+"trPr",new XElement(W+"cantSplit")):null,cells));
        }
          // Headings with no row Id are added after every row, at the end of the table.
          foreach(var heading in ObjectHeadings.At(act,null))t.Add(new XElement(W+"tr",WordTable.Cell(tableWidth,P(ObjectHeadings.Caption(act,heading),true,"left",keepNext:true),"EDF5F1",widths.Count)));
        return t;}        }}
