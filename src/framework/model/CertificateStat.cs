/*
 * Holds the filters and results for one certificate statistics report. The filters are a labelled
 * text, a workstation code, a date range as strings, and lists of goods and exporters. Results go
 * in StatList as untyped rows. The derived properties build display text from these values.
 * GetColumnsLabel and GetCountries both read the string at index 1 of each row, so they return
 * matching order and count. StatList must be set before either is read.
 */
using System.Collections;
using System.Collections.Generic;

namespace JalvaTor.Framework.model
{
    public class CertificateStat
    {
        private string _belmevelInfo;
        private string _arm;
        private string _dateFrom;
        private string _dateTo;
        private IList<string> _lstGoods;
        private IList<string> _lstExporters;

        private IList _statList;

        private IList<Country> _countries;

        public CertificateStat()
        { }

        #region Properties

        public string BelmevelInfo
        {
            get { return _belmevelInfo; }
            set { _belmevelInfo = value; }
        }

        public string Arm
        {
            get { return _arm; }
            set { _arm = value; }
        }

        /// <summary>
        /// Arm is appended to a fixed prefix; a null Arm is concatenated as empty, leaving only the
        /// prefix and its trailing space.
        /// </summary>
        public string GetArmLabel
        {
            get { return "АРМ " + Arm; }
        }

        public string DateFrom
        {
            get { return _dateFrom; }
            set { _dateFrom = value; }
        }

        public string DateTo
        {
            get { return _dateTo; }
            set { _dateTo = value; }
        }

        public IList<string> LstGoods
        {
            get { return _lstGoods; }
            set { _lstGoods = value; }
        }

        public string GetGoodsString
        {
            get
            {
                // For example, ["a", "b"] gives "a, b" and an empty list gives an empty string; a
                // null list makes string.Join throw ArgumentNullException.
                return string.Join(", ", LstGoods);
            }
        }

        public IList<string> LstExporters
        {
            get { return _lstExporters; }
            set { _lstExporters = value; }
        }

        public string GetExportersString
        {
            get
            {
                return string.Join(", ", LstExporters);
            }
        }

        /// <summary>
        /// Each element must be an object[] whose index 1 holds a string, or the casts in the
        /// derived properties throw InvalidCastException.
        /// </summary>
        public IList StatList
        {
            get { return _statList; }
            set { _statList = value; }
        }

        public IList<string> GetColumnsLabel
        {
            get
            {
                IList<string> lstColumnLabel = new List<string>();

                // For example, rows {x, "Tea"} and {y, "Salt"} yield ["Tea", "Salt"]; a null
                // StatList throws NullReferenceException here.
                for (int i = 0; i < StatList.Count; i++)
                {
                    object[] oarr = (object[]) StatList[i];
                    lstColumnLabel.Add((string) oarr[1]);
                }

                return lstColumnLabel;
            }
        }

        public IList<Country> Countries
        {
            get { return _countries; }
            set { _countries = value; }
        }

        public IList<Country> GetCountries
        {
            get
            {
                // Each call builds new Country objects from the rows and does not read or update
                // the separately settable Countries list.
                IList<Country> retLst = new List<Country>();
                for(int i = 0; i < StatList.Count; i++)
                {
                    object[] oarr = (object[])StatList[i];
                    retLst.Add(new Country((string)oarr[1]));
                }
                return retLst;
            }
        }

        #endregion
    }
}
