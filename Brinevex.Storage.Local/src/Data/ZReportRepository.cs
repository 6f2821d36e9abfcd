using System.Collections.Generic;
using Brinevex.Data.SQLite;
using Brinevex.Pos.Core.Models;
using Brinevex.Storage.Local.Data.RowMappers;
using System;
using System.Linq;

namespace Brinevex.Storage.Local.Data
{
	public class ZReportRepository : DataRepository<ZReport>
	{
		#region Members

		/// <summary>
		/// Because of IFNULL, both maxima return 0 rather than NULL when the table is empty.
		/// </summary>
		static readonly string SELECT_LAST_Z_REPORT_DOCUMENT_ID = $"SELECT IFNULL(MAX({nameof(ZReport.ToDocumentId)}), 0) FROM {nameof(ZReport)}";
		static readonly string SELECT_LAST_Z_REPORT_NUMBER = $"SELECT IFNULL(MAX({nameof(ZReport.Number)}), 0) FROM {nameof(ZReport)}";
		static readonly string INSERT = $"INSERT INTO {nameof(ZReport)} ({nameof(ZReport.Number)}, {nameof(ZReport.FromDocumentId)}, {nameof(ZReport.ToDocumentId)}, {nameof(ZReport.DateCreated)}) VALUES (:{nameof(ZReport.Number)}, :{nameof(ZReport.FromDocumentId)}, :{nameof(ZReport.ToDocumentId)}, :{nameof(ZReport.DateCreated)})";
		/// <summary>
		/// Gives 0 when no documents are open. The subquery is IFNULL over MAX, so with no reports
		/// it returns 0 and every document counts as open.
		/// </summary>
		static readonly string SELECT_FIRST_OPEN_DOCUMENT_ID = $"SELECT IFNULL(MIN({nameof(ZReport.Id)}),0) FROM {nameof(Document)} WHERE Id > (SELECT IFNULL(MAX({nameof(ZReport.ToDocumentId)}),0) FROM {nameof(ZReport)})";
		static readonly string SELECT_LAST_OPEN_DOCUMENT_ID = $"SELECT IFNULL(MAX({nameof(ZReport.Id)}),0) FROM {nameof(Document)} WHERE Id > (SELECT IFNULL(MAX({nameof(ZReport.ToDocumentId)}),0) FROM {nameof(ZReport)})";
		/// <summary>
		/// Both date bounds are inclusive, and reports numbered 0 or below are left out.
		/// </summary>
		static readonly string SELECT_Z_REPORTS = $"SELECT {nameof(ZReport.Id)}, {nameof(ZReport.Number)}, {nameof(ZReport.FromDocumentId)}, {nameof(ZReport.ToDocumentId)}, {nameof(ZReport.DateCreated)} FROM {nameof(ZReport)} WHERE {nameof(ZReport.Number)} > 0 AND {nameof(ZReport.DateCreated)} >= :From AND {nameof(ZReport.DateCreated)} <= :To";
		static readonly string SELECT_Z_REPORT_BY_NUMBER = $"SELECT {nameof(ZReport.Id)}, {nameof(ZReport.Number)}, {nameof(ZReport.FromDocumentId)}, {nameof(ZReport.ToDocumentId)}, {nameof(ZReport.DateCreated)} FROM {nameof(ZReport)} WHERE {nameof(ZReport.Number)}=:{nameof(ZReport.Number)}";
		static readonly ZReportRowMapper rowMapper = new ZReportRowMapper();

		#endregion

		#region Methods

		public int GetLastZReportDocumentId()
		{
			return Convert.ToInt32(Get<object>(SELECT_LAST_Z_REPORT_DOCUMENT_ID));
		}

		public int GetLastZReportNumber()
		{
			return Convert.ToInt32(Get<object>(SELECT_LAST_Z_REPORT_NUMBER));
		}

		/// <summary>
		/// Returns a boxed int even though the declared type is object; 0 means no open document.
		/// </summary>
		public object GetFirstOpenDocumentId()
		{
			return Convert.ToInt32(Get<object>(SELECT_FIRST_OPEN_DOCUMENT_ID));
		}

		public object GetLastOpenDocumentId()
		{
			return Convert.ToInt32(Get<object>(SELECT_LAST_OPEN_DOCUMENT_ID));
		}

		public override bool Insert(ZReport entity)
		{
			// A DateCreated still at DateTime.MinValue is stamped with the current local time. Id
			// is written back only when a row was inserted, and the return value says whether one
			// was.
			long lastId = 0;

			var count = Execute(INSERT, new[]
			{
				new SQLiteQueryParameter("Number", entity.Number),
				new SQLiteQueryParameter("FromDocumentId", entity.FromDocumentId),
				new SQLiteQueryParameter("ToDocumentId", entity.ToDocumentId),
				new SQLiteQueryParameter("DateCreated", entity.DateCreated == DateTime.MinValue ? DateTime.Now : entity.DateCreated)
			},
				out lastId);

			if (count > 0)
			{
				entity.Id = lastId;
			}

			return count > 0;
		}

		public IEnumerable<ZReport> GetZReports(DateTime from, DateTime to)
		{
			return GetList(SELECT_Z_REPORTS, new[]
			{
				new SQLiteQueryParameter("From", from),
				new SQLiteQueryParameter("To", to)
			}, rowMapper);
		}

		public ZReport GetZReport(int zReportNumber)
		{
			// Looks the report up by its number, not by its Id.
			return Get(SELECT_Z_REPORT_BY_NUMBER, SQLiteQueryParameter.Single("Number", zReportNumber), rowMapper);
		}

		#endregion
	}
}
