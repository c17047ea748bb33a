// Xem ảnh phóng to: một lớp phủ toàn màn hình, bấm vào đâu cũng đóng.
window.imageGallery = {
    showLightbox: function (src) {
        var lop = document.createElement('div');
        lop.style.cssText = 'position:fixed;inset:0;background:rgba(0,0,0,.8);display:flex;align-items:center;justify-content:center;z-index:3000;cursor:zoom-out';
        var anh = document.createElement('img');
        anh.src = src;
        anh.style.cssText = 'max-width:90vw;max-height:90vh';
        lop.appendChild(anh);
        lop.onclick = function () { lop.remove(); };
        document.body.appendChild(lop);
    }
};
