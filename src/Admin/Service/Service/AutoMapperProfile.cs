/*
 * Declares the AutoMapper maps, which match properties by name. Most maps go from DTO to entity
 * only, while KhachHang and Voucher/GiamGia also map back.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;

namespace Admin.Service.Service
{
    public class AutoMapperProfile : Profile
    {
        public AutoMapperProfile()
        {
            CreateMap<NhanVienDTO, NhanVien>();
            CreateMap<NguoiDungDTO, NguoiDung>();
            CreateMap<DiaChiDTO, DiaChi>();
            // ReverseMap lets an entity be turned back into a KhachHangDTO. DTO fields that have
            // no matching source property stay unset.
            CreateMap<KhachHangDTO, KhachHang>().ReverseMap();
            CreateMap<HoaDonDTO, HoaDon>();
            CreateMap<HoaDonChiTietDTO, HoaDonChiTiet>();
            CreateMap<ChiTietMonAnDTO, ChiTietMonAn>();
            CreateMap<AnhDTO, Anh>();
            CreateMap<Voucher, GiamGia>().ReverseMap();
        }
    }
}
