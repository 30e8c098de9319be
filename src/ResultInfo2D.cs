/*
 * Holds the grid and error-correction figures of one detected two-dimensional barcode, filled from
 * the worker by result index. FillResult writes all five private fields through out parameters,
 * one worker call each, and the read-only properties simply return them. Until FillResult runs,
 * every value reads as 0 from the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using BitStack = System.Collections.Generic.Stack<bool>;

namespace Drarivan.BarcodeXpressSdk
{
    public class ResultInfo2D
    {
        /// <summary>
        /// The fields are written only by the constructor and by FillResult, so outside code sees
        /// them change only through a FillResult call.
        /// </summary>
        private int rowsDetected;
        private int columnsDetected;
        private int rows;
        private int columns;
        private int errorCorrectionLevel;

        public ResultInfo2D()
        {
            rowsDetected = 0;
            columnsDetected = 0;
            rows = 0;
            columns = 0;
            errorCorrectionLevel = 0;
        }

        public int RowsDetected
        {
            get
            {
                return rowsDetected;
            }
        }

        public int ColumnsDetected
        {
            get
            {
                return columnsDetected;
            }
        }

        public int Rows
        {
            get
            {
                return rows;
            }
        }

        public int Columns
        {
            get
            {
                return columns;
            }
        }

        public int ErrorCorrectionLevel
        {
            get
            {
                return errorCorrectionLevel;
            }
        }

        /*!
          \brief  This internal method is used to fill out the values and state of barcode object.
          It is called right after each barcode is detected.
          */
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal BarcodeStatus FillResult(IntPtr BarcodeId, int index)
        {
            // Pull ResultInfo2D blob information.
            int status = (int)BarcodeStatus.Status_OK;

            // Each out argument writes straight into its backing field, so a field is updated
            // before its status is checked. All five calls use the same handle and index.
            status = WorkerImports.WorkerGetResult2DRowsDetected(BarcodeId, index, out rowsDetected);
            if (status != (int)BarcodeStatus.Status_OK)
            {
                // Errors pass IntPtr.Zero rather than BarcodeId to the handler. If the handler
                // returns, the remaining fields are still fetched.
                ErrorHandler.HandleBarcodeError(status, IntPtr.Zero);
            }


            status = WorkerImports.WorkerGetResult2DColumnsDetected(BarcodeId, index, out columnsDetected);
            if (status != (int)BarcodeStatus.Status_OK)
            {
                ErrorHandler.HandleBarcodeError(status, IntPtr.Zero);
            }


            status = WorkerImports.WorkerGetResult2DRows(BarcodeId, index, out rows);
            if (status != (int)BarcodeStatus.Status_OK)
            {
                ErrorHandler.HandleBarcodeError(status, IntPtr.Zero);
            }


            status = WorkerImports.WorkerGetResult2DColumns(BarcodeId, index, out columns);
            if (status != (int)BarcodeStatus.Status_OK)
            {
                ErrorHandler.HandleBarcodeError(status, IntPtr.Zero);
            }


            status = WorkerImports.WorkerGetResult2DErrorCorrectionLevel(BarcodeId, index, out errorCorrectionLevel);
            if (status != (int)BarcodeStatus.Status_OK)
            {
                ErrorHandler.HandleBarcodeError(status, IntPtr.Zero);
            }

            // Status_OK is returned whenever control reaches this point, whatever the individual
            // calls returned, so failures reach callers only through ErrorHandler.
            return BarcodeStatus.Status_OK;
        }
    }
}
