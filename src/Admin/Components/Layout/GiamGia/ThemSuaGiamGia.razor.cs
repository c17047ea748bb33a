/*
 * Renders a modal form, built by hand with RenderTreeBuilder, that creates a voucher or edits the
 * one passed in Voucher. OnInitialized fills formData from a copy of that parameter or with
 * defaults, and OnInitializedAsync loads the voucher list from the API into vouchers. Inputs write
 * straight into formData, while the select writes discountType, which decides whether the
 * percentage or the fixed-amount field is shown. On a valid submit, HandleSubmit rejects a
 * duplicate name or an end date before the start date with a Swal alert, clears the unused
 * discount field and passes formData to OnSave.
 */
using System.Linq.Expressions;
using Admin.Service.IService;
using API.Models.DTO;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Admin.Components.Pages.GiamGia;

public class ThemSuaGiamGia : ComponentBase
{
    /// <summary>
    /// Utility CSS classes shared by the helper methods, so every input, checkbox, error message
    /// and two-column row is styled the same way.
    /// </summary>
    private const string InputClass = "w-full px-3 py-2 border border-gray-300 rounded-md focus:outline-none focus:ring-2 focus:ring-blue-500";
    private const string CheckboxClass = "h-4 w-4 text-blue-600 focus:ring-blue-500 border-gray-300 rounded";
    private const string ErrorClass = "text-red-500 text-sm mt-1";
    private const string RowClass = "grid grid-cols-1 md:grid-cols-2 gap-4";

    [Inject] private IApiService apiService { get; set; }
    [Inject] private IJSRuntime JS { get; set; }

    [Parameter] public Voucher? Voucher { get; set; }
    [Parameter] public bool IsEdit { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback<Voucher> OnSave { get; set; }

    /// <summary>
    /// Working copy bound to the EditForm; edits land here, not in the Voucher parameter, until
    /// HandleSubmit passes it to OnSave.
    /// </summary>
    private Voucher formData = new();
    /// <summary>
    /// Holds the value of the selected select option, either "percentage" or "fixed"; IsPercentage
    /// and IsFixed read it to pick the value input, and HandleSubmit reads it to null out the other
    /// discount field.
    /// </summary>
    private string discountType = "percentage";
    /// <summary>
    /// Voucher list from the API, used only by HandleSubmit to check name uniqueness; it stays
    /// empty if the request returns null.
    /// </summary>
    private List<Voucher> vouchers = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers in this method are fixed constants so the renderer can diff each
        // element across renders; a number that changed between renders would make Blazor rebuild
        // that part instead of updating it.
        builder.AddMarkupContent(0, "<link href=\"css/ThemSuaGiamGia.css\" rel=\"stylesheet\">");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "modal-overlay");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "modal-box");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "fixed inset-0 bg-black bg-opacity-50 flex items-center justify-center z-50");
        // Clicking the dark backdrop closes the modal through HandleOverlayClick.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleOverlayClick));
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "bg-white rounded-lg p-6 w-full max-w-2xl max-h-[90vh] overflow-y-auto");
        // Stops clicks inside the white panel from bubbling to the backdrop's onclick, which would
        // otherwise close the modal on every click in the form.
        builder.AddEventStopPropagationAttribute(10, "onclick", true);

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "flex justify-between items-center mb-6");
        builder.OpenElement(13, "h2");
        builder.AddAttribute(14, "class", "text-xl font-bold");
        builder.AddContent(15, IsEdit ? "Chỉnh sửa voucher" : "Tạo voucher mới");
        builder.CloseElement();
        builder.OpenElement(16, "button");
        // Wraps the parent's OnClose so the × button closes the modal directly.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddAttribute(18, "class", "text-gray-500 hover:text-gray-700 text-2xl");
        builder.AddContent(19, "×");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<EditForm>(20);
        builder.AddComponentParameter(21, "Model", formData);
        // HandleSubmit runs only after the EditForm's validation passes, so the checks in it come
        // on top of the data-annotation rules.
        builder.AddComponentParameter(22, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, new Func<Task>(HandleSubmit)));
        // The EditContext argument is ignored; the method group BuildFormContent is used as the
        // RenderFragment for the form body.
        builder.AddComponentParameter(23, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        // Turns on validation from data-annotation attributes on the Voucher model; its messages
        // appear through the ValidationMessage components added by AddValidationMessage.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "space-y-4");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", RowClass);
        builder.OpenElement(5, "div");
        builder.AddMarkupContent(6, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Tên voucher <span class=\"text-red-500\">*</span></label>");
        builder.OpenComponent<InputText>(7);
        builder.AddComponentParameter(8, "class", InputClass);
        builder.AddComponentParameter(9, "placeholder", "Tên hiển thị");
        // Value, ValueChanged and ValueExpression together are what @bind-Value would produce;
        // ValueExpression tells the EditForm which formData field the input and its validation
        // messages belong to.
        builder.AddComponentParameter(10, "Value", formData.Ten);
        builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formData.Ten = value));
        builder.AddComponentParameter(12, "ValueExpression", (Expression<Func<string>>)(() => formData.Ten));
        builder.CloseComponent();
        AddValidationMessage(builder, 13, () => formData.Ten);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", RowClass);
        builder.OpenElement(16, "div");
        builder.AddMarkupContent(17, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Loại giảm giá</label>");
        builder.OpenElement(18, "select");
        builder.AddAttribute(19, "class", InputClass);
        // Value attribute plus the binder on onchange give two-way binding to discountType;
        // SetUpdatesAttributeName lets the renderer treat the browser's value as already updated
        // when the user picks an option.
        builder.AddAttribute(20, "value", BindConverter.FormatValue(discountType));
        builder.AddAttribute(21, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => discountType = value, discountType));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(22, "option");
        builder.AddAttribute(23, "value", "percentage");
        builder.AddContent(24, "Phần trăm (%)");
        builder.CloseElement();
        builder.OpenElement(25, "option");
        builder.AddAttribute(26, "value", "fixed");
        builder.AddContent(27, "Số tiền cố định");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(28, "div");
        builder.AddMarkupContent(29, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Giá trị <span class=\"text-red-500\">*</span></label>");
        // Both options of the select map to one of these two flags, so one value input shows at a
        // time; changing the select re-renders and swaps the input.
        if (IsPercentage)
        {
            // Percentage input: placeholder 20, min 1, max 100, passed to the input as attributes.
            AddInputNumber(builder, 30, "20", "1", "100", formData.PhanTramKhuyenMai, value => formData.PhanTramKhuyenMai = value, () => formData.PhanTramKhuyenMai);
            AddValidationMessage(builder, 31, () => formData.PhanTramKhuyenMai);
        }
        if (IsFixed)
        {
            // Fixed-amount input gets min 1000 and no max, because a null max makes AddInputNumber
            // skip that attribute.
            AddInputNumber(builder, 32, "50000", "1000", null, formData.SoTienKhuyenMai, value => formData.SoTienKhuyenMai = value, () => formData.SoTienKhuyenMai);
            AddValidationMessage(builder, 33, () => formData.SoTienKhuyenMai);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", RowClass);
        builder.OpenElement(36, "div");
        builder.AddMarkupContent(37, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Đơn hàng tối thiểu</label>");
        AddInputNumber(builder, 38, "100000", "0", null, formData.SoTienToiThieu, value => formData.SoTienToiThieu = value, () => formData.SoTienToiThieu);
        builder.CloseElement();
        builder.OpenElement(39, "div");
        builder.AddMarkupContent(40, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Số lượng <span class=\"text-red-500\">*</span></label>");
        // Quantity starts at 1 for a new voucher and has a min of 1 on the input.
        AddInputNumber(builder, 41, "1000", "1", null, formData.Soluong, value => formData.Soluong = value, () => formData.Soluong);
        AddValidationMessage(builder, 42, () => formData.Soluong);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", RowClass);
        builder.OpenElement(45, "div");
        builder.AddMarkupContent(46, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Ngày bắt đầu</label>");
        AddInputDate(builder, 47, formData.NgayBatDau, value => formData.NgayBatDau = value, () => formData.NgayBatDau);
        AddValidationMessage(builder, 48, () => formData.NgayBatDau);
        builder.CloseElement();
        builder.OpenElement(49, "div");
        builder.AddMarkupContent(50, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Ngày kết thúc</label>");
        AddInputDate(builder, 51, formData.NgayKetThuc, value => formData.NgayKetThuc = value, () => formData.NgayKetThuc);
        AddValidationMessage(builder, 52, () => formData.NgayKetThuc);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", RowClass);
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "flex items-center space-x-2");
        AddCheckbox(builder, 57, formData.ApDungSanPham, value => formData.ApDungSanPham = value, () => formData.ApDungSanPham);
        builder.AddMarkupContent(58, "<label class=\"text-sm font-medium text-gray-700\">Áp dụng cho sản phẩm cụ thể</label>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "div");
        builder.AddMarkupContent(60, "<label class=\"block text-sm font-medium text-gray-700 mb-1\">Mô tả (tùy chọn)</label>");
        builder.OpenComponent<InputTextArea>(61);
        builder.AddComponentParameter(62, "class", InputClass);
        builder.AddComponentParameter(63, "placeholder", "Mô tả chi tiết về voucher...");
        builder.AddComponentParameter(64, "rows", "3");
        builder.AddComponentParameter(65, "Value", formData.MoTa);
        builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, value => formData.MoTa = value));
        builder.AddComponentParameter(67, "ValueExpression", (Expression<Func<string>>)(() => formData.MoTa));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(68, "div");
        builder.AddAttribute(69, "class", "flex items-center space-x-2");
        AddCheckbox(builder, 70, formData.TrangThai, value => formData.TrangThai = value, () => formData.TrangThai);
        builder.AddMarkupContent(71, "<label class=\"text-sm font-medium text-gray-700\">Kích hoạt voucher ngay</label>");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(72, "div");
        builder.AddAttribute(73, "class", "flex justify-end space-x-3 mt-6 pt-4 border-t border-gray-200");
        builder.OpenElement(74, "button");
        builder.AddAttribute(75, "type", "button");
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
        builder.AddAttribute(77, "class", "px-4 py-2 text-gray-600 border border-gray-300 rounded-md hover:bg-gray-50");
        builder.AddContent(78, "Hủy");
        builder.CloseElement();
        builder.OpenElement(79, "button");
        builder.AddAttribute(80, "type", "submit");
        builder.AddAttribute(81, "class", "px-4 py-2 bg-blue-600 text-white rounded-md hover:bg-blue-700");
        builder.AddContent(82, IsEdit ? "Cập nhật" : "Tạo voucher");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Adds an InputNumber&lt;T&gt; bound to one formData field. OpenRegion wraps it so its inner
    /// sequence numbers start at 0 independent of the caller, which only passes one sequence number
    /// per call.
    /// </summary>
    private void AddInputNumber<T>(RenderTreeBuilder builder, int sequence, string placeholder, string min, string? max, T value, Action<T> setValue, Expression<Func<T>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputNumber<T>>(0);
        builder.AddComponentParameter(1, "class", InputClass);
        builder.AddComponentParameter(2, "placeholder", placeholder);
        builder.AddComponentParameter(3, "min", min);
        // Sequence 4 is skipped when max is null; the region keeps this from clashing with the
        // caller's numbering.
        if (max != null)
        {
            builder.AddComponentParameter(4, "max", max);
        }
        builder.AddComponentParameter(5, "Value", value);
        // Creates an EventCallback<T> from the setter lambda, so the component re-renders after
        // each value change.
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(7, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same region-and-binding pattern as AddInputNumber, for a DateTime field shown as a date
    /// picker.
    /// </summary>
    private void AddInputDate(RenderTreeBuilder builder, int sequence, DateTime value, Action<DateTime> setValue, Expression<Func<DateTime>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputDate<DateTime>>(0);
        builder.AddComponentParameter(1, "class", InputClass);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same pattern for a bool field, using CheckboxClass instead of InputClass.
    /// </summary>
    private void AddCheckbox(RenderTreeBuilder builder, int sequence, bool value, Action<bool> setValue, Expression<Func<bool>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<InputCheckbox>(0);
        builder.AddComponentParameter(1, "class", CheckboxClass);
        builder.AddComponentParameter(2, "Value", value);
        builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.AddComponentParameter(4, "ValueExpression", valueExpression);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Shows validation errors for the field the expression points to; it is static because it uses
    /// no instance state, only the ErrorClass constant.
    /// </summary>
    private static void AddValidationMessage<T>(RenderTreeBuilder builder, int sequence, Expression<Func<T>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ValidationMessage<T>>(0);
        builder.AddComponentParameter(1, "For", field);
        builder.AddComponentParameter(2, "class", ErrorClass);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync() 
    {
        // Fetches the voucher list from the "GiamGia" endpoint; a null result becomes an empty
        // list, so name checks then find no match.
        var result = await apiService.GetAsync<List<Voucher>>("GiamGia");
        vouchers = result ?? new List<Voucher>();
    }

    /// <summary>
    /// Blazor calls OnInitialized before OnInitializedAsync, so formData is set before the voucher
    /// list arrives.
    /// </summary>
    protected override void OnInitialized()
    {
        if (Voucher != null)
        {
            // Copies each field into a new instance, so cancelling leaves the parent's Voucher
            // object unchanged.
            formData = new Voucher
            {
                Id = Voucher.Id,
                Ten = Voucher.Ten,
                Soluong = Voucher.Soluong,
                SoTienKhuyenMai = Voucher.SoTienKhuyenMai,
                PhanTramKhuyenMai = Voucher.PhanTramKhuyenMai,
                SoTienToiThieu = Voucher.SoTienToiThieu,
                NgayBatDau = Voucher.NgayBatDau,
                NgayKetThuc = Voucher.NgayKetThuc,
                MoTa = Voucher.MoTa,
                ApDungSanPham = Voucher.ApDungSanPham,
                TrangThai = Voucher.TrangThai
            };
            // A voucher with PhanTramKhuyenMai = 20 opens with "percentage"; one with
            // PhanTramKhuyenMai null opens with "fixed", whatever SoTienKhuyenMai holds.
            discountType = Voucher.PhanTramKhuyenMai.HasValue ? "percentage" : "fixed";
        }
        else
        {
            // New-voucher defaults: both dates today, so the start-before-end check passes at
            // once, quantity 1, and the voucher marked active.
            formData = new Voucher 
            { 
                Ten = string.Empty, 
                Soluong = 1, 
                SoTienKhuyenMai = null,
                PhanTramKhuyenMai = null,
                SoTienToiThieu = 0,
                NgayBatDau = DateTime.Today,
                NgayKetThuc = DateTime.Today,
                MoTa = string.Empty,
                ApDungSanPham = false,
                TrangThai = true
            };
        }
    }

    private async Task HandleSubmit()
    {
        // When editing, the voucher itself is left out of the name check by its Id, so saving
        // without renaming is allowed; names are compared with == and so are case-sensitive.
        if (Voucher != null)
        {
            var duplicate = vouchers.Find(x => x.Id != formData.Id && x.Ten == formData.Ten);
            if (duplicate != null)
            {
                await JS.InvokeVoidAsync("Swal.fire", new { icon = "error", title = "Tên voucher đã tồn tại", text = "Vui lòng nhập tên khác." });
                return;
            }
        }
        else
        {
            // When creating, any existing voucher with exactly the same name blocks the save.
            var existing = vouchers.Find(x => x.Ten == formData.Ten);
            if (existing != null)
            {
                await JS.InvokeVoidAsync("Swal.fire", new { icon = "error", title = "Tên voucher đã tồn tại", text = "Vui lòng nhập tên khác." });
                return;
            }
        }
        // Equal dates pass: start and end both today is a valid one-day voucher, while an end one
        // day before the start is rejected.
        if (formData.NgayKetThuc < formData.NgayBatDau)
        {
            await JS.InvokeVoidAsync("Swal.fire", new { icon = "error", title = "Ngày không hợp lệ", text = "Ngày kết thúc phải lớn hơn hoặc bằng ngày bắt đầu." });
            return;
        }

        // Clear the other discount type
        formData.PhanTramKhuyenMai = discountType == "percentage" ? formData.PhanTramKhuyenMai : null;
        // With discountType "fixed", PhanTramKhuyenMai = 20 and SoTienKhuyenMai = 50000, the save
        // sends PhanTramKhuyenMai null and SoTienKhuyenMai 50000.
        formData.SoTienKhuyenMai = discountType == "fixed" ? formData.SoTienKhuyenMai : null;

        // The parent's OnSave gets formData itself, not a copy.
        await OnSave.InvokeAsync(formData);
    }

    private async Task HandleOverlayClick()
    {
        // Forwards the backdrop click to the parent's OnClose.
        await OnClose.InvokeAsync();
    }

    private bool IsPercentage => discountType == "percentage";
    private bool IsFixed => discountType == "fixed";
}
