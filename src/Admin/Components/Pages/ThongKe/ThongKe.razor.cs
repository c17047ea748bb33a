using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Admin.Service.IService;
using Admin.Service.Service;
using API.Models.ViewModels.Thongke;
using API.Models;
using API.Models.DTO;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.ThongKe
{
	[Layout(typeof(Admin.Components.Layout.MainLayout))]
	[Route("/thongke")]
	public partial class ThongKe : ComponentBase
	{
		[Inject] private IJSRuntime JS { get; set; }
		[Inject] NavigationManager manager { get; set; }

		[Inject] private IChiTietMonAnService ChiTietMonAnService { get; set; }
		[Inject] private IApiService apiService { get; set; }

		/// <summary>
		/// Both lists are loaded once at initialisation. Every filter change recomputes from these
		/// in-memory copies without calling the API again.
		/// </summary>
		private List<HoaDon> hoaDons = new();
		private List<HoaDonChiTiet> hoaDonChiTiets = new();

		private List<ChiTietMonAnDTO> chitietmonAns = new List<ChiTietMonAnDTO>();
		// Phần trăm thay đổi so với kỳ trước của ngày, tuần, tháng, năm
		private string PercentDoanhThuHomNay { get; set; } = "0%";
		private string PercentDonHangHomNay { get; set; } = "0%";
		private string PercentSanPhamHomNay { get; set; } = "0%";

		private string PercentDoanhThuTuanNay { get; set; } = "0%";
		private string PercentDonHangTuanNay { get; set; } = "0%";
		private string PercentSanPhamTuanNay { get; set; } = "0%";

		private string PercentDoanhThuThangNay { get; set; } = "0%";
		private string PercentDonHangThangNay { get; set; } = "0%";
		private string PercentSanPhamThangNay { get; set; } = "0%";

		private string PercentDoanhThuNamNay { get; set; } = "0%";
		private string PercentDonHangNamNay { get; set; } = "0%";
		private string PercentSanPhamNamNay { get; set; } = "0%";

		public List<DanhSachSanPhamBanChay> sanPhamBanChays { get; set; } = new List<DanhSachSanPhamBanChay>();

		//Bộ lọc

		private string activeFilter = "NGÀY";
		private List<string> filterOptions = new List<string> { "NGÀY", "TUẦN", "THÁNG", "NĂM", "TÙY CHỈNH" };
		/// <summary>
		/// FilterData keeps only the date part, so the default custom range covers today and the
		/// seven days before it.
		/// </summary>
		private DateTime StartDate { get; set; } = DateTime.Now.AddDays(-7); // Default 7 days back for custom
		private DateTime EndDate { get; set; } = DateTime.Now; // Default today for custom

		// Thống kê tổng quan
		private decimal TongSoTienHomNay;
		private int SoLuongSanPhamHomNay;
		private int DonThanhCongHomNay;
		private int DonHangHuyHomNay;
		private int DonTraHomNay;
		private decimal TongSoTienTuanNay;
		private int SoLuongSanPhamTuanNay;
		private int DonThanhCongTuanNay;
		private int DonHangHuyTuanNay;
		private int DonTraTuanNay;
		private decimal TongSoTienThangNay;
		private int SoLuongSanPhamThangNay;
		private int DonThanhCongThangNay;
		private int DonHangHuyThangNay;
		private int DonTraThangNay;
		private decimal TongSoTienNamNay;
		private int SoLuongSanPhamNamNay;
		private int DonThanhCongNamNay;
		private int DonHangHuyNamNay;
		private int DonTraNamNay;

		// Data
		private int PercentDaHuy { get; set; }
		private int PercentChoXacNhan { get; set; }
		private int PercentChoGiaoHang { get; set; }
		private int PercentDangVanChuyen { get; set; }
		private int PercentDaGiaoHang { get; set; }
		private int PercentDaThanhToan { get; set; }
		private int PercentChoThanhToan { get; set; }
		private int PercentHoanThanh { get; set; }
		private int PercentTraHang { get; set; }

		private List<ChartSegment> Data = new List<ChartSegment>();

		// Pie Chart
		private string BuildPieGradient()
		{
			// Angles are scaled by the sum of the rounded percentages, not by 100, so the ring
			// always closes at 360deg even when the percentages add up to more or less than 100.
			// Example: values 50, 30 and 30 give a total of 110, so the first segment spans 0 to
			// 164deg.
			double total = Data.Sum(x => x.Value);
			if (total == 0) return "#ccc"; // Kỳ không có đơn: vòng xám, không chia cho 0
			List<string> gradientParts = new();
			double startAngle = 0;
			foreach (var segment in Data)
			{
				var segmentValue = segment.Value / total;
				var endAngle = startAngle + segmentValue * 360;
				// Each end angle becomes the next start angle, so the rounded boundaries coincide
				// and adjacent segments leave no gap.
				gradientParts.Add($"{segment.Color} {startAngle:F0}deg {endAngle:F0}deg");
				startAngle = endAngle;
			}
			return $"conic-gradient({string.Join(", ", gradientParts)})";
		}

		// Product Table
		private List<int> PageSizes1 = new List<int> { 5, 10 };
		private int _pageSize1 = 5;
		/// <summary>
		/// PageSizes1 offers only 5 and 10. After a size change the table returns to the first
		/// page, overriding the clamp inside UpdatePaging1.
		/// </summary>
		private int PageSize1
		{
			get => _pageSize1;
			set
			{
				if (_pageSize1 != value)
				{
					_pageSize1 = value;
					UpdatePaging1();
					CurrentPage1 = 0;
				}
			}
		}
		private List<List<DanhSachSanPhamBanChay>> PagedProducts1 = new();
		private int CurrentPage1 = 0;
		private int TotalPages1 = 0;
		private List<DanhSachSanPhamBanChay> monans2 = new List<DanhSachSanPhamBanChay>();

		// Component state variables for the second product table
		private List<int> PageSizes2 = new List<int> { 5, 10 };
		private int _pageSize2 = 5;
		private int PageSize2
		{
			get => _pageSize2;
			set
			{
				if (_pageSize2 != value)
				{
					_pageSize2 = value;
					UpdatePaging2();
					CurrentPage2 = 0;
				}
			}
		}
		private List<List<DanhSachSanPhamBanChay>> PagedProducts2 = new();
		private int CurrentPage2 = 0;
		private int TotalPages2 = 0;
		protected override async Task OnInitializedAsync()
		{
			try
			{
				// Retrieve data from APIs
				hoaDons = await apiService.GetAsync<List<HoaDon>>("HoaDon") ?? new List<HoaDon>();
				// A null response becomes an empty list, so the queries below can enumerate
				// hoaDons and hoaDonChiTiets without null checks.
				hoaDonChiTiets = await apiService.GetAsync<List<HoaDonChiTiet>>("HoaDonChiTiet") ?? new List<HoaDonChiTiet>();
				// Lấy danh sách chi tiết món ăn
				chitietmonAns = await ChiTietMonAnService.GetAll();

				// Log loaded data counts
				Console.WriteLine($"Loaded {hoaDons?.Count} HoaDon records.");
				Console.WriteLine($"Loaded {hoaDonChiTiets?.Count} HoaDonChiTiet records.");
				Console.WriteLine($"Loaded {chitietmonAns.Count} ChiTietMonAn records.");

				// Gom nhóm chi tiết món ăn theo món
				monans2 = chitietmonAns.GroupBy(x=>x.MonAnId)
					.Select(group => new DanhSachSanPhamBanChay
					{
						Anh = group.FirstOrDefault()?.DanhSachAnh?.FirstOrDefault()?.DuongDan ?? "",
						KichCo = group.FirstOrDefault()?.KichCo ?? "Không rõ",
						TenSanPham = group.FirstOrDefault()?.Ten ?? "Chưa rõ tên",
						SoLuong = group.Sum(x => x.Soluong),     // Tổng số lượng của nhóm
						GiaTien = group.Min(x => x.Gia)            // Giá thấp nhất trong nhóm
					})
					.ToList();

				// Đã hủy
				Data = new List<ChartSegment>
				{
					new ChartSegment
					{
						Label = "Đã huỷ",
						ValueFunc = () => PercentDaHuy,
						Color = "#e74c3c"
					},

					// Chờ xác nhận
					new ChartSegment
					{
						Label = "Chờ xác nhận",
						ValueFunc = () => PercentChoXacNhan,
						Color = "#f1c40f"
					},

					// Chờ giao hàng
					new ChartSegment
					{
						Label = "Chờ giao hàng",
						ValueFunc = () => PercentChoGiaoHang,
						Color = "#8e44ad"
					},

					// Đang vận chuyển
					new ChartSegment
					{
						Label = "Đang vận chuyển",
						ValueFunc = () => PercentDangVanChuyen,
						Color = "#3498db"
					},

					// Đã giao hàng
					new ChartSegment
					{
						Label = "Đã giao hàng",
						ValueFunc = () => PercentDaGiaoHang,
						Color = "#1abc9c"
					},

					// Đã thanh toán
					new ChartSegment
					{
						Label = "Đã thanh toán",
						ValueFunc = () => PercentDaThanhToan,
						Color = "#2ecc71"
					},

					// Chờ thanh toán
					new ChartSegment
					{
						Label = "Chờ thanh toán",
						ValueFunc = () => PercentChoThanhToan,
						Color = "#95a5a6"
					},

					// Hoàn thành
					new ChartSegment
					{
						Label = "Hoàn thành",
						ValueFunc = () => PercentHoanThanh,
						Color = "#27ae60"
					},

					// Trả hàng
					new ChartSegment
					{
						Label = "Trả hàng",
						ValueFunc = () => PercentTraHang,
						Color = "#16a085"
					}
				};

				// Calculate initial stats for "NGÀY" (Today)
				CalculateStatsForPeriod(DateTime.Now.Date, DateTime.Now.Date, out TongSoTienHomNay, out SoLuongSanPhamHomNay, out DonThanhCongHomNay, out DonHangHuyHomNay, out DonTraHomNay);

				// Calculate initial stats for "TUẦN" (This Week - Monday to Sunday)
				var startOfWeek = GetStartOfWeek(DateTime.Now);
				// GetStartOfWeek treats Monday as the first day. On a Sunday, diff is (0 - 1 + 7)
				// % 7 = 6, so the week runs from the Monday six days earlier to that Sunday.
				var endOfWeek = startOfWeek.AddDays(6);

				CalculateStatsForPeriod(startOfWeek, endOfWeek, out TongSoTienTuanNay, out SoLuongSanPhamTuanNay, out DonThanhCongTuanNay, out DonHangHuyTuanNay, out DonTraTuanNay);

				// Calculate initial stats for "THÁNG" (This Month - first to last day)
				var startOfMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
				// Adding a month to day 1 and stepping back a day gives the true last day, for
				// example 30 for April and 29 for February in a leap year.
				var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1).Date;

				CalculateStatsForPeriod(startOfMonth, endOfMonth, out TongSoTienThangNay, out SoLuongSanPhamThangNay, out DonThanhCongThangNay, out DonHangHuyThangNay, out DonTraThangNay);

				// Calculate for "NĂM" (This Year - Jan 1st to Dec 31st)
				var startOfYear = new DateTime(DateTime.Now.Year, 1, 1).Date;
				var endOfYear = new DateTime(DateTime.Now.Year, 12, 31).Date;

				CalculateStatsForPeriod(startOfYear, endOfYear, out TongSoTienNamNay, out SoLuongSanPhamNamNay, out DonThanhCongNamNay, out DonHangHuyNamNay, out DonTraNamNay);

				// Calculate Yesterday's stats and percentages
				var yesterday = DateTime.Now.Date.AddDays(-1);
				CalculateStatsForPeriod(yesterday, yesterday, out decimal TongSoTienHomQua, out int SoLuongSanPhamHomQua, out int DonThanhCongHomQua, out int DonHangHuyHomQua, out int DonTraHomQua);

				// Logic tính phần trăm (dòng tổng) cho đúng
				var currentTotalMoney = TongSoTienHomNay;
				var currentTotalProducts = SoLuongSanPhamHomNay;
				var currentSuccessfulOrders = DonThanhCongHomNay;
				PercentDoanhThuHomNay = CalculatePercentageChange(currentTotalMoney, TongSoTienHomQua);
				PercentDonHangHomNay = CalculatePercentageChange(currentSuccessfulOrders, DonThanhCongHomQua);
				PercentSanPhamHomNay = CalculatePercentageChange(currentTotalProducts, SoLuongSanPhamHomQua);

				// Calculate Last Week's stats and percentages
				var lastWeekStart = GetStartOfWeek(DateTime.Now.AddDays(-7));
				var lastWeekEnd = lastWeekStart.AddDays(6);
				CalculateStatsForPeriod(lastWeekStart, lastWeekEnd, out decimal TongSoTienTuanTruoc, out int SoLuongSanPhamTuanTruoc, out int DonThanhCongTuanTruoc, out int DonHangHuyTuanTruoc, out int DonTraTuanTruoc);

				currentTotalMoney = TongSoTienTuanNay;
				currentTotalProducts = SoLuongSanPhamTuanNay;
				currentSuccessfulOrders = DonThanhCongTuanNay;
				PercentDoanhThuTuanNay = CalculatePercentageChange(currentTotalMoney, TongSoTienTuanTruoc);
				PercentDonHangTuanNay = CalculatePercentageChange(currentSuccessfulOrders, DonThanhCongTuanTruoc);
				PercentSanPhamTuanNay = CalculatePercentageChange(currentTotalProducts, SoLuongSanPhamTuanTruoc);

				// Calculate Last Month's stats and percentages
				var lastMonthStart = startOfMonth.AddMonths(-1);
				var lastMonthEnd = lastMonthStart.AddMonths(1).AddDays(-1);
				CalculateStatsForPeriod(lastMonthStart, lastMonthEnd, out decimal TongSoTienThangTruoc, out int SoLuongSanPhamThangTruoc, out int DonThanhCongThangTruoc, out int DonHangHuyThangTruoc, out int DonTraThangTruoc);

				currentTotalMoney = TongSoTienThangNay;
				currentTotalProducts = SoLuongSanPhamThangNay;
				currentSuccessfulOrders = DonThanhCongThangNay;
				PercentDoanhThuThangNay = CalculatePercentageChange(currentTotalMoney, TongSoTienThangTruoc);
				PercentDonHangThangNay = CalculatePercentageChange(currentSuccessfulOrders, DonThanhCongThangTruoc);
				PercentSanPhamThangNay = CalculatePercentageChange(currentTotalProducts, SoLuongSanPhamThangTruoc);

				// Calculate Last Year's stats and percentages
				var lastYearStart = startOfYear.AddYears(-1);
				var lastYearEnd = endOfYear.AddYears(-1);
				CalculateStatsForPeriod(lastYearStart, lastYearEnd, out decimal TongSoTienNamTruoc, out int SoLuongSanPhamNamTruoc, out int DonThanhCongNamTruoc, out int DonHangHuyNamTruoc, out int DonTraNamTruoc);

				currentTotalMoney = TongSoTienNamNay;
				currentTotalProducts = SoLuongSanPhamNamNay;
				currentSuccessfulOrders = DonThanhCongNamNay;
				PercentDoanhThuNamNay = CalculatePercentageChange(currentTotalMoney, TongSoTienNamTruoc);
				PercentDonHangNamNay = CalculatePercentageChange(currentSuccessfulOrders, DonThanhCongNamTruoc);
				PercentSanPhamNamNay = CalculatePercentageChange(currentTotalProducts, SoLuongSanPhamNamTruoc);

				// Calculate percentages for the chart based on HoaDon.TrangThai and HoaDonChiTiet.TrangThai
				// This now applies to the initial data loaded (default filter is 'TODAY')
				var initialStartDate = DateTime.Now.Date;
				var initialEndDate = DateTime.Now.Date; // Default filter is 'TODAY'
				// FilterData below computes the same percentages for activeFilter, which starts as
				// "NGÀY", so both calls cover today.
				CalculateOrderStatusPercentages(initialStartDate, initialEndDate);

				// Dồn filter tại đây
				await FilterData();

				// Update top selling products
				UpdatePaging1(); // Update the paging and ensure CurrentPage1 is 0
				// The second table lists every dish from ChiTietMonAn grouped by MonAnId, with the
				// summed Soluong and the lowest Gia. It does not depend on the period, so it is
				// only paged here, and FilterData leaves it alone.
				UpdatePaging2(); // Update the paging for the second table

				// Re-render the component after updating data and paging
				StateHasChanged();
			}
			catch (Exception ex)
			{
				// Log any exceptions that occur during initialization
				Console.WriteLine($"An error occurred during component initialization: {ex.Message}");
				// Rethrowing lets the failure reach the renderer instead of leaving the page on
				// its zero defaults.
				throw; // Rethrow the exception to indicate initialization failure
			}
		}

		// Hàm tính tổng tiền, số lượng sản phẩm (HoaDonChiTiet.Soluong),
		// đơn thành công (HoaDon.TrangThai == "hoàn thành"),
		// đơn huỷ (HoaDon.TrangThai == "đã huỷ"),
		// và đơn trả (HoaDonChiTiet.TrangThai == false và HoaDon.TrangThai == "hoàn thành")
		// trong khoảng thời gian cho trước.
		private void CalculateStatsForPeriod(
			DateTime startDate,
			DateTime endDate,
			out decimal totalMoney,
			out int totalProducts,
			out int successfulOrders,
			out int cancelledOrders,
			out int returnedOrders)
		{
			// Revenue counts four statuses, including "trả hàng", while the order and product
			// counts below use only "hoàn thành". Here a null TrangThai is skipped; the queries
			// below call Equals on it directly and need it non-null. Bounds are compared against
			// NgayTao.Date, so callers must pass midnight dates, and both ends are inclusive.
			totalMoney = hoaDons
				?.Where(hd =>
					hd.NgayTao.Date >= startDate &&
					hd.NgayTao.Date <= endDate &&
					(hd.TrangThai?.Equals("đã giao", StringComparison.OrdinalIgnoreCase) == true ||
					 hd.TrangThai?.Equals("đã thanh toán", StringComparison.OrdinalIgnoreCase) == true ||
					 hd.TrangThai?.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase) == true ||
					 hd.TrangThai?.Equals("trả hàng", StringComparison.OrdinalIgnoreCase) == true)
				)
				.Sum(hd => hd.TongTienSauKhiGiam) ?? 0;

			// Only detail lines still marked true count. A line marked false on a completed order
			// is treated as returned and left out of the product total.
			totalProducts = hoaDons
				?.Join(hoaDonChiTiets,
					hoaDon => hoaDon.Id,
					hoaDonChiTiet => hoaDonChiTiet.HoaDonId,
					(hoaDon, hoaDonChiTiet) => new { hoaDon.NgayTao, hoaDonChiTiet.Soluong, hoaDon.TrangThai, TTHoaDonct = hoaDonChiTiet.TrangThai })
				.Where(x =>
					x.NgayTao.Date >= startDate &&
					x.NgayTao.Date <= endDate &&
					x.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase) ==true &&
					x.TTHoaDonct
				)
				.Sum(x => x.Soluong) ?? 0;

			// A completed order that has a returned line is counted here and also in
			// returnedOrders.
			successfulOrders = hoaDons
				?.Count(hd =>
					hd.NgayTao.Date >= startDate &&
					hd.NgayTao.Date <= endDate &&
					hd.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase)) ?? 0;

			cancelledOrders = hoaDons
				?.Count(hd =>
					hd.NgayTao.Date >= startDate &&
					hd.NgayTao.Date <= endDate &&
					hd.TrangThai.Equals("đã huỷ", StringComparison.OrdinalIgnoreCase)) ?? 0;

			// Returned Orders: Invoices where Status is "Hoàn thành" AND at least one detail item has TrangThai == false
			returnedOrders = hoaDons
				?.Join(hoaDonChiTiets,
					hoaDon => hoaDon.Id,
					hoaDonChiTiet => hoaDonChiTiet.HoaDonId,
					(hoaDon, hoaDonChiTiet) => new { hoaDon.Id, hoaDon.NgayTao, hoaDon.TrangThai, TTHoaDonct = hoaDonChiTiet.TrangThai })
				.Where(x =>
					x.NgayTao.Date >= startDate &&
					x.NgayTao.Date <= endDate &&
					x.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase) &&
					!x.TTHoaDonct
				)
				.DistinctBy(x => x.Id)
				.Count() ?? 0;
		}

		// Hàm lọc dữ liệu thủ công theo khoảng thời gian
		private async Task FilterData()
		{
			// Determine the date range based on the active filter
			DateTime startDateFilter;
			DateTime endDateFilter;

			// Every branch yields midnight dates, and the queries compare NgayTao.Date against
			// them inclusively. An unknown filter value falls back to today.
			switch (activeFilter)
			{
				case "NGÀY":
					startDateFilter = DateTime.Now.Date;
					endDateFilter = DateTime.Now.Date;
					break;
				case "TUẦN":
					startDateFilter = GetStartOfWeek(DateTime.Now);
					endDateFilter = startDateFilter.AddDays(6);
					break;
				case "THÁNG":
					startDateFilter = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).Date;
					endDateFilter = startDateFilter.AddMonths(1).AddDays(-1).Date;
					break;
				case "NĂM":
					startDateFilter = new DateTime(DateTime.Now.Year, 1, 1).Date;
					endDateFilter = new DateTime(DateTime.Now.Year, 12, 31).Date;
					break;
				case "TÙY CHỈNH":
					startDateFilter = StartDate.Date;
					endDateFilter = EndDate.Date;
					break;
				default:
					startDateFilter = DateTime.Now.Date;
					endDateFilter = DateTime.Now.Date;
					break;
			}
			// Join hoadon với chitiet => Join với chitietmonan
			sanPhamBanChays = hoaDons
				.Join(hoaDonChiTiets,
					hd => hd.Id,
					hdct => hdct.HoaDonId,
					(hd, hdct) => new { hd, hdct })
				.Join(chitietmonAns,
					c => c.hdct.ChiTietMonAnId,
					ma => ma.Id,
					(c, ma) => new { c, ma })
				.Where(c =>
					c.c.hd.NgayTao.Date >= startDateFilter &&
					c.c.hd.NgayTao.Date <= endDateFilter &&
					c.c.hd.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase) &&
					c.c.hdct.TrangThai)
				.Select(c => new
				{
					TenMonAn = c.ma.Ten,
					DuongDanAnh = c.ma.DanhSachAnh?.FirstOrDefault()?.DuongDan ?? "",
					Gia = c.c.hdct.ThanhTien,
					KichCo = c.ma.KichCo,
					SoLuong = c.c.hdct.Soluong
				})
				.GroupBy(x => x.TenMonAn)
				.Select(g => new DanhSachSanPhamBanChay
				{
					TenSanPham = g.Key,
					Anh = g.First().DuongDanAnh,
					GiaTien = g.Sum(x => x.Gia),
					KichCo = string.Join(", ", g.Select(x => x.KichCo).Distinct()),
					SoLuong = g.Sum(x => x.SoLuong)
				})
				.OrderByDescending(x => x.SoLuong)
				.ToList();

			// Calculate percentages for the chart based on the FILTERED period
			CalculateOrderStatusPercentages(startDateFilter, endDateFilter);

			// Update current top selling products display
			UpdatePaging1();
		}

		// Hàm thiết lập bộ lọc được kích hoạt
		private async Task SetActiveFilter(string filter)
		{
			// Must be set before FilterData, which reads activeFilter to pick the date range.
			activeFilter = filter;
			await FilterData(); // Gọi lại filter toàn phần => cập nhật bảng + biểu đồ
			Console.WriteLine(activeFilter);
			StateHasChanged();
		}

		// Hàm áp dụng bộ lọc tùy chỉnh theo ngày bắt đầu và kết thúc
		private async Task ApplyCustomFilter()
		{
			// StartDate and EndDate only take effect when activeFilter is "TÙY CHỈNH". Under any
			// other filter this recomputes the active preset. If StartDate is after EndDate
			// nothing matches, so the table empties and the ring turns grey.
			await FilterData(); // cũng gọi FilterData vì bao gồm luôn logic tùy chỉnh
			StateHasChanged();
		}

		// Hàm lấy ngày bắt đầu của tuần (Thứ Hai), xử lý trường hợp Chủ Nhật là ngày cuối tuần
		private DateTime GetStartOfWeek(DateTime date)
		{
			// Calculate the number of days to subtract to get to the last Monday
			// DayOfWeek.Sunday is 0, Monday is 1, ..., Saturday is 6
			int diff = ((int)date.DayOfWeek - 1 + 7) % 7; // Difference from Monday

			// Subtract the difference to get to the last Monday
			return date.AddDays(-1 * diff).Date;
		}

		// Hàm tính toán phần trăm thay đổi giữa hai giá trị (dành cho tiền và số lượng)
		private string CalculatePercentageChange(decimal currentValue, decimal previousValue)
		{
			// Any rise from zero shows as "+100%" whatever its size, because there is no base to
			// divide by.
			if (previousValue == 0)
			{
				// Nếu giá trị trước đó là 0 và giá trị hiện tại > 0, coi là tăng 100%.
				// Nếu cả hai đều 0, coi là 0%.
				return currentValue > 0 ? "+100%" : "0%";
			}
			else
			{
				// Example: 100 against 80 gives (100 - 80) / 80 * 100 = 25, shown as "+25%"; 60
				// against 80 gives "-25%". The format puts the sign first, which
				// GetPercentageCssClass relies on.
				decimal change = (currentValue - previousValue) / previousValue * 100;
				// Format với 2 chữ số thập phân và thêm ký hiệu nếu cần
				return $"{change:+#.##;-#.##;0}%";
			}
		}

		// Hàm tính toán phần trăm thay đổi giữa hai giá trị số nguyên (dành cho số lượng đếm)
		private string CalculatePercentageChange(int currentValue, int previousValue)
		{
			// Counts go through the decimal version, so the zero rule and the format are the same
			// for both.
			return CalculatePercentageChange((decimal)currentValue, (decimal)previousValue); // Gọi lại hàm decimal để tính toán
		}

		// Hàm helper để trả về class CSS dựa trên phần trăm thay đổi
		private string GetPercentageCssClass(string percentage)
		{
			// Only the leading sign matters, so "0%" and any unsigned value get no class.
			if (percentage.StartsWith("+"))
				return "up";
			else if (percentage.StartsWith("-"))
				return "down";
			else
				return ""; // Không đổi
		}

		// Hàm tính toán tỷ lệ phần trăm cho từng trạng thái đơn hàng trong khoảng thời gian cho trước
		private void CalculateOrderStatusPercentages(DateTime startDate, DateTime endDate)
		{
			// 1. Get the set of orders relevant to the current filter period.
			var relevantOrders = hoaDons.Where(hd => hd.NgayTao.Date >= startDate && hd.NgayTao.Date <= endDate).ToList() ?? new List<HoaDon>();
			var totalOrders = relevantOrders.Count();

			// totalOrders is the divisor for every percentage below, so this check must come
			// first.
			if (totalOrders == 0)
			{
				// If there are no orders in the period, all percentages are 0.
				PercentDaHuy = 0;
				PercentChoXacNhan = 0;
				PercentChoGiaoHang = 0;
				PercentDangVanChuyen = 0;
				PercentDaGiaoHang = 0;
				PercentDaThanhToan = 0;
				PercentChoThanhToan = 0;
				PercentHoanThanh = 0;
				PercentTraHang = 0;
				return; // Exit if no orders to avoid division by zero
			}

			// 2. Calculate counts for each primary status from the relevantOrders
			int cancelled = relevantOrders.Count(hd => hd.TrangThai.Equals("đã huỷ", StringComparison.OrdinalIgnoreCase));
			int pendingConfirmation = relevantOrders.Count(hd => hd.TrangThai.Equals("chờ xác nhận", StringComparison.OrdinalIgnoreCase));
			int pendingShipping = relevantOrders.Count(hd => hd.TrangThai.Equals("chờ giao", StringComparison.OrdinalIgnoreCase));
			int shipping = relevantOrders.Count(hd => hd.TrangThai.Equals("vận chuyển", StringComparison.OrdinalIgnoreCase));
			int delivered = relevantOrders.Count(hd => hd.TrangThai.Equals("đã giao", StringComparison.OrdinalIgnoreCase));
			int paid = relevantOrders.Count(hd => hd.TrangThai.Equals("đã thanh toán", StringComparison.OrdinalIgnoreCase));
			int pendingPayment = relevantOrders.Count(hd => hd.TrangThai.Equals("chờ thanh toán", StringComparison.OrdinalIgnoreCase));
			int completed = relevantOrders.Count(hd => hd.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase));

			// Calculate "Returned" based on HoaDon.TrangThai AND the presence of returned items in relevantOrders
			// This ensures TraHang is calculated only from orders within the filtered period.
			int returned = relevantOrders.Count(hd =>
				hd.TrangThai.Equals("hoàn thành", StringComparison.OrdinalIgnoreCase) // Check for the main status
				 && hoaDonChiTiets.Any(hdct => hdct.HoaDonId == hd.Id && hdct.TrangThai == false) // Check for at least one item marked as returned (false)
			);


			// 3. Calculate percentages relative to the total number of orders in the period
			PercentDaHuy = (int)Math.Round((double)cancelled / totalOrders * 100);
			// Math.Round uses banker's rounding by default: 1 of 8 orders is 12.5 and becomes 12,
			// while 3 of 8 is 37.5 and becomes 38.
			PercentChoXacNhan = (int)Math.Round((double)pendingConfirmation / totalOrders * 100);
			PercentChoGiaoHang = (int)Math.Round((double)pendingShipping / totalOrders * 100);
			PercentDangVanChuyen = (int)Math.Round((double)shipping / totalOrders * 100);
			PercentDaGiaoHang = (int)Math.Round((double)delivered / totalOrders * 100);
			PercentDaThanhToan = (int)Math.Round((double)paid / totalOrders * 100);
			PercentChoThanhToan = (int)Math.Round((double)pendingPayment / totalOrders * 100);
			PercentHoanThanh = (int)Math.Round((double)completed / totalOrders * 100);
			// An order counted here is also counted in PercentHoanThanh, and an order whose
			// TrangThai matches none of the labels above (for example "trả hàng") falls in no
			// segment, so the nine values need not add up to 100.
			PercentTraHang = (int)Math.Round((double)returned / totalOrders * 100);

			StateHasChanged(); // Request a re-render to update the chart and progress bars
		}

		// Hàm cập nhật phân trang cho sản phẩm bán chạy
		private void UpdatePaging1()
		{
			// Example: 12 products at page size 5 give 3 pages holding 5, 5 and 2. An empty list
			// gives 0 pages, so PagedProducts1 has no entry at index 0.
			TotalPages1 = (int)Math.Ceiling((double)sanPhamBanChays.Count / PageSize1);
			PagedProducts1 = new List<List<DanhSachSanPhamBanChay>>();
			for (int i = 0; i < TotalPages1; i++)
			{
				PagedProducts1.Add(sanPhamBanChays.Skip(i * PageSize1).Take(PageSize1).ToList());
			}
			// Reset trang hiện tại nếu nó vượt quá tổng số trang mới
			if (CurrentPage1 >= TotalPages1 && TotalPages1 > 0)
			{
				// Clamps to the last page when a new filter leaves fewer products than before.
				CurrentPage1 = TotalPages1 - 1;
			}
			else if (TotalPages1 == 0)
			{
				CurrentPage1 = 0;
			}
		}

		// Hàm đặt trang hiện tại cho sản phẩm bán chạy
		private void SetPage1(int page)
		{
			// Out-of-range page numbers are ignored and the current page stays.
			if (page >= 0 && page < TotalPages1)
			{
				CurrentPage1 = page;
			}
		}

		// Hàm cập nhật phân trang cho bảng sản phẩm thứ hai

		private void UpdatePaging2()
		{
			TotalPages2 = (int)Math.Ceiling((double)monans2.Count / PageSize2);
			PagedProducts2 = new List<List<DanhSachSanPhamBanChay>>();
			for (int i = 0; i < TotalPages2; i++)
			{
				PagedProducts2.Add(monans2.Skip(i * PageSize2).Take(PageSize2).ToList());
			}
			// Reset trang hiện tại nếu nó vượt quá tổng số trang mới
			if (CurrentPage2 >= TotalPages2 && TotalPages2 > 0)
			{
				CurrentPage2 = TotalPages2 - 1;
			}
			else if (TotalPages2 == 0)
			{
				CurrentPage2 = 0;
			}
		}

		// Hàm đặt trang hiện tại cho bảng sản phẩm thứ hai
		private void SetPage2(int page)
		{
			if (page >= 0 && page < TotalPages2)
			{
				CurrentPage2 = page;
			}
		}

		// ChartSegment helper class
		public class ChartSegment
		{
			public string Label { get; set; } = string.Empty;
			public Func<double> ValueFunc { get; set; }
			/// <summary>
			/// Evaluated on every read, so the segments built once in OnInitializedAsync always
			/// show the current Percent fields after each filter change. A segment whose ValueFunc
			/// was never set throws here.
			/// </summary>
			public double Value => ValueFunc.Invoke();

			public string Color { get; set; } = "#ccc";
		}
	}
}
