/*
 * Serializes lists of Delivery and Inventory records into the inherited JsonStringBuilder, writing
 * one object per record with a fixed key order. String fields go through StringField. Numeric and
 * flag fields are appended from their preformatted properties as they stand, so that text must
 * already be a valid JSON value. A first-item flag separates the objects with commas, and each
 * constructor closes the array with ']'.
 */
using System.Collections.Generic;

namespace PDAClient.Models {
	/// <summary>
	/// The whole payload is built inside the constructor from the list passed in.
	/// </summary>
	public class JsonDelivery : clsJsonBuilder {
		public JsonDelivery (List<Delivery> deliveries) {
			// Only the first object is written without a leading comma, so three records give
			// {..},{..},{..}].
			bool first = true;
			foreach (var delivery in deliveries) {
				JsonStringBuilder.Append(first ? "{" : ",{");
				JsonStringBuilder.Append("\"line_id\":" + delivery.line_id_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"invoice_no\":");
				StringField(delivery.invoice_no);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"upc_code\":");
				StringField(delivery.upc_code);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"description\":");
				StringField(delivery.description);
				JsonStringBuilder.Append(",");
				// formattedDeptSubdept is inserted raw, so any quoting must come from that
				// property itself.
				JsonStringBuilder.Append("\"department\":" + delivery.formattedDeptSubdept);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"vendor_id\":");
				StringField(delivery.vendor_id);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"upc_pack_size\":" + delivery.upc_pack_size_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"id\":");
				StringField(delivery.id);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"pack_size\":" + delivery.pack_size_str);
				JsonStringBuilder.Append(",");	
				// Cost, list price and quantity use their _formatted properties, which fix how the
				// numbers appear in the payload.
				JsonStringBuilder.Append("\"unit_cost\":" + delivery.unit_cost_formatted);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"unit_list\":" + delivery.unit_list_formatted);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"unit_qty\":" + delivery.unit_qty_formatted);
				JsonStringBuilder.Append(",");
				// nonstock and new_item go in unquoted, as the text of their _str properties.
				JsonStringBuilder.Append("\"nonstock\":" + delivery.nonstock_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"new_item\":" + delivery.new_item_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"vendor_item\":");
				StringField(delivery.vendor_item);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"redemptionID\":");
				StringField(delivery.redemptionID);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"redemption\":" + delivery.redemption_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"discount\":" + delivery.discount_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"fileDate\":");
				StringField(delivery.fileDate);
				JsonStringBuilder.Append("}");
				first = false;
			}
			// With an empty list no object is written and only ']' is appended.
			JsonStringBuilder.Append("]");
		}
	}

	/// <summary>
	/// Follows the same pattern as JsonDelivery, but writes ref_no in place of invoice_no, places
	/// department after id, and has no nonstock or vendor_item keys.
	/// </summary>
	public class JsonInventory : clsJsonBuilder {
		public JsonInventory(List<Inventory> inventories) {
			bool first = true;
			foreach (var inventory in inventories) {
				JsonStringBuilder.Append(first ? "{" : ",{");
				JsonStringBuilder.Append("\"line_id\":" + inventory.line_id_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"ref_no\":");
				StringField(inventory.ref_no);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"upc_code\":");
				StringField(inventory.upc_code);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"description\":");
				StringField(inventory.description);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"vendor_id\":");
				StringField(inventory.vendor_id);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"upc_pack_size\":" + inventory.upc_pack_size_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"id\":");
				StringField(inventory.id);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"department\":" + inventory.formattedDeptSubdept);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"pack_size\":" + inventory.pack_size_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"unit_cost\":" + inventory.unit_cost_formatted);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"unit_list\":" + inventory.unit_list_formatted);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"unit_qty\":" + inventory.unit_qty_formatted);
				JsonStringBuilder.Append(",");
				// Inventory has no nonstock key, so new_item follows unit_qty directly.
				JsonStringBuilder.Append("\"new_item\":" + inventory.new_item_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"redemptionID\":");
				StringField(inventory.redemptionID);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"redemption\":" + inventory.redemption_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"discount\":" + inventory.discount_str);
				JsonStringBuilder.Append(",");
				JsonStringBuilder.Append("\"fileDate\":");
				StringField(inventory.fileDate);
				JsonStringBuilder.Append("}");
				first = false;
			}
			// As with deliveries, an empty list yields just ']'.
			JsonStringBuilder.Append("]");
		}
	}
}
