/*
 * Extends a Modbus item built from a command definition with a settable StatusCode, which can also
 * be given at construction, recording that item's outcome.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus {
    public class ModbusItemResult : ModbusItem {

        public ModbusItemResult() {
        }

        public ModbusItemResult(ModbusCommandDefinition tag)
            : base(tag) {
        }

        public ModbusItemResult(ModbusCommandDefinition tag,StatusCode statusCode) : base(tag) {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; set; }
    }
}
