namespace PDAClient.Models {
	/// <summary>
	/// Reads site records. With bReuse true, the single shared static model is filled again and
	/// returned, so an earlier result is overwritten by the next call.
	/// </summary>
	public class JsonSiteMappingModel : clsJsonParse {
		static SiteMappingModel _staticModel = new SiteMappingModel();
		public SiteMappingModel GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new SiteMappingModel();
			model.site_no_string = this.GetValue(entry, "site_no");
			model.location_num = this.GetValue(entry, "location_num");
			model.site_name = this.GetValue(entry, "site_name");
			// The street and city are not in the reply, so they are cleared to stop values from a
			// previous reused record showing through.
			model.station_street = null; 
			model.station_city = null;
			this.CleanEntry(index);
			return model;
		}
		public JsonSiteMappingModel() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"site_no\"");
			FieldNumber("\"location_num\"");
			FieldNumber("\"site_name\"");
			return 3;
		}
	}

	public class JsonSiteInventory : clsJsonParse {
		static SiteInventory _staticModel = new SiteInventory();
		public SiteInventory GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new SiteInventory();
			model.ID = this.GetValue(entry, "ID");
			model.pksize_str = this.GetValue(entry, "pksize");
			model.UPC = this.GetValue(entry, "UPC");
			model.upc_pack_size_str = this.GetValue(entry, "upc_pack_size");
			model.Description = this.GetValue(entry, "Description");
			model.UnitCost_str = this.GetValue(entry, "UnitCost");
			model.UnitList_str = this.GetValue(entry, "UnitList");
			model.Qty_str = this.GetValue(entry, "OpenQty");
			model.dept_str = this.GetValue(entry, "dept");
			model.subdept_str = this.GetValue(entry, "subdept");
			model.vendor_id = this.GetValue(entry, "vendor_id");
			model.crv_id = this.GetValue(entry, "crv_id");
			this.CleanEntry(index);
			return model;
		}
		public JsonSiteInventory() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"ID\"");
			FieldNumber("\"pksize\"");
			FieldNumber("\"UPC\"");
			FieldNumber("\"upc_pack_size\"");
			FieldNumber("\"Description\"");
			FieldNumber("\"UnitCost\"");
			FieldNumber("\"UnitList\"");
			FieldNumber("\"OpenQty\"");
			FieldNumber("\"dept\"");
			FieldNumber("\"subdept\"");
			FieldNumber("\"vendor_id\"");
			// vendor_item gets a slot but GetEntry never reads it, so it is still counted in the
			// 13.
			FieldNumber("\"vendor_item\"");
			FieldNumber("\"crv_id\"");
			return 13;
		}
	}

	public class JsonVendorItems : clsJsonParse {
		static VendorItemModel _staticModel = new VendorItemModel();
		public VendorItemModel GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount) {
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new VendorItemModel();
			model.VendorID = this.GetValue(entry, "VendorId");
			model.VendorItemID = this.GetValue(entry, "VendorItemID");
			// "Id" is the item's id, and it maps to ItemID.
			model.ItemID = this.GetValue(entry, "Id");
			model.PackSizeStr = this.GetValue(entry, "PackSize");
			this.CleanEntry(index);
			return model;
		}
		public JsonVendorItems() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"VendorId\"");
			FieldNumber("\"VendorItemID\"");
			FieldNumber("\"Id\"");
			FieldNumber("\"PackSize\"");
			return 4;
		}
	}

	public class JsonVendors : clsJsonParse {
		static VendorModel _staticModel = new VendorModel();
		public VendorModel GetEntry(int index, bool bReuse) {
			if (index >= this.EntryCount) {
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new VendorModel();
			model.vendor_id = this.GetValue(entry, "VendorId");
			model.name = this.GetValue(entry, "CompanyName");
			this.CleanEntry(index);
			return model;
		}
		public JsonVendors() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"VendorId\"");
			FieldNumber("\"CompanyName\"");
			return 2;
		}
	}

	public class JsonDepartments : clsJsonParse {
		static DepartmentModel _staticModel = new DepartmentModel();
		public DepartmentModel GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new DepartmentModel();
			model.account_id = this.GetValue(entry, "AccountId");
			model.name = this.GetValue(entry, "Name");
			this.CleanEntry(index);
			return model;
		}
		public JsonDepartments() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"AccountId\"");
			FieldNumber("\"Name\"");
			return 2;
		}
	}

	public class JsonUpdateFileInfo : clsJsonParse {
		static UpdateFileInfo _staticModel = new UpdateFileInfo();
		public UpdateFileInfo GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new UpdateFileInfo();
			model.Version = this.GetValue(entry, "Version");
			model.FileSize_str = this.GetValue(entry, "FileSize");
			model.FullFileName = this.GetValue(entry, "FullFileName");
			this.CleanEntry(index);
			return model;
		}
		public JsonUpdateFileInfo() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"Version\"");
			FieldNumber("\"FileSize\"");
			FieldNumber("\"FullFileName\"");
			return 3;
		}
	}

	public class JsonRedemptions : clsJsonParse {
		static RedemptionModel _staticModel = new RedemptionModel();
		public RedemptionModel GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new RedemptionModel();
			// The Crv fields map onto the redemption names of the model.
			model.RedemptionID = this.GetValue(entry, "CrvID");
			model.Name = this.GetValue(entry, "CrvName");
			model.Amount_str = this.GetValue(entry, "CrvAmount");
			model.ItemID = this.GetValue(entry, "InventoryID");
			model.Department_str = this.GetValue(entry, "Department");
			model.Subdepartment_str = this.GetValue(entry, "Subdepartment");

			this.CleanEntry(index);
			return model;
			
		}
		public JsonRedemptions() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"CrvID\"");
			FieldNumber("\"CrvName\"");
			FieldNumber("\"CrvAmount\"");
			FieldNumber("\"InventoryID\"");
			FieldNumber("\"Department\"");
			FieldNumber("\"Subdepartment\"");
			return 6;
		}
	}

	public class JsonItemGroups : clsJsonParse {
		static ItemGroupModel _staticModel = new ItemGroupModel();
		public ItemGroupModel GetEntry(int index, bool bReuse) {
			if (index >= this.EntryCount) {
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new ItemGroupModel();
			model.item_group_id = this.GetValue(entry, "item_group_id");
			model.name = this.GetValue(entry, "name");
			this.CleanEntry(index);
			return model;
		}
		public JsonItemGroups() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"item_group_id\"");
			FieldNumber("\"name\"");
			return 2;
		}
	}

	public class JsonExpenses : clsJsonParse {
		static ExpenseModel _staticModel = new ExpenseModel();
		public ExpenseModel GetEntry(int index, bool bReuse)
		{
			if (index >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new ExpenseModel();
			model.account_id = this.GetValue(entry, "account_id");
			model.name = this.GetValue(entry, "name");
			model.use_on_items_str = this.GetValue(entry, "use_on_items");
			this.CleanEntry(index);
			return model;	
		}
		public JsonExpenses() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"account_id\"");
			FieldNumber("\"name\"");
			FieldNumber("\"use_on_items\"");
			return 3;
		}
	}

	public class JsonSubdepartments : clsJsonParse {
		static SubdepartmentModel _staticModel = new SubdepartmentModel();
		public SubdepartmentModel GetEntry(int index, bool bReuse) {
			if (index >= this.EntryCount) {
				return null;
			}
			var entry = this.GetEntry(index);
			var model = bReuse ? _staticModel : new SubdepartmentModel();
			model.sId = this.GetValue(entry, "Id");
			model.sAccountId = this.GetValue(entry, "AccountId");
			model.name = this.GetValue(entry, "Name");
			this.CleanEntry(index);
			return model;
		}
		public JsonSubdepartments() {
			bAutoClean = true;
		}
		/// <summary>
		/// Sets up the FieldNumbers to use and counts the number of fields expected for each parsing (entry)
		/// </summary>
		public int SetUpRawFieldList() {
			FieldNumber("\"Id\"");
			FieldNumber("\"AccountId\"");
			FieldNumber("\"Name\"");
			return 3;
		}
	}

	public class JsonServerException : clsJsonParse {
		/// <summary>
		/// Error replies hold a single object, so only entry 0 is read, into a new model each time.
		/// </summary>
		public ServerException GetEntry()
		{
			if (0 >= this.EntryCount)
			{
				return null;
			}
			var entry = this.GetEntry(0);
			var model = new ServerException();
			model.Message = this.GetValue(entry, "Message");
			model.ExceptionMessage = this.GetValue(entry, "ExceptionMessage");
			model.ExceptionType = this.GetValue(entry, "ExceptionType");
			model.StackTrace = this.GetValue(entry, "StackTrace");
			return model;
		}
		public JsonServerException() { }
		
	}
}
