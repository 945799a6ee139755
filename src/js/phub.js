// pHub's page scripts: the date picker, the report pages' after-postback work, the summary's
// filters and columns, and the detail boxes filled from aging.asmx.

function byId(id) { return document.getElementById(id); }

// A date picker on a text box: the browser's own, writing M/d/yyyy back into the box.
function calendar(box) {
    var pick = document.createElement('input'), m = /^(\d+)\/(\d+)\/(\d{4})$/.exec(box.value);
    pick.type = 'date';
    if (m) pick.value = m[3] + '-' + ('0' + m[1]).slice(-2) + '-' + ('0' + m[2]).slice(-2);
    var close = function () { pick.onblur = null; pick.parentNode.removeChild(pick); };
    pick.onchange = function () {
        var p = pick.value.split('-');
        if (p.length == 3) box.value = (+p[1]) + '/' + (+p[2]) + '/' + p[0];
        close();
    };
    pick.onblur = close;
    box.parentNode.insertBefore(pick, box.nextSibling);
    pick.focus();
    if (pick.showPicker) try { pick.showPicker(); } catch (e) { }
}

// Calls a method of aging.asmx as its ScriptService callers do and hands on the HTML it returns.
function callService(method, args, done) {
    var x = new XMLHttpRequest();
    x.open('POST', 'aging.asmx/' + method, true);
    x.setRequestHeader('Content-Type', 'application/json; charset=utf-8');
    x.onload = function () { done(x.status == 200 ? JSON.parse(x.responseText).d : x.responseText); };
    x.send(JSON.stringify(args));
}

// Shows HTML in the page's detail box, next to the element clicked; a click on the box closes it.
function showDetail(near, html) {
    var box = byId('detail'), r = near.getBoundingClientRect();
    box.innerHTML = html;
    box.style.left = (r.left + window.pageXOffset) + 'px';
    box.style.top = (r.bottom + window.pageYOffset + 2) + 'px';
    box.style.display = 'block';
    box.onclick = function () { box.style.display = 'none'; };
}

// "5 Dec,2026" (a day column's title) as 12/5/2026; "" when the title is not a day.
function titleDate(t) {
    var m = /^(\d+) ([A-Za-z]{3}),(\d{4})/.exec(t);
    if (!m) return '';
    return ('JanFebMarAprMayJunJulAugSepOctNovDec'.indexOf(m[2]) / 3 + 1) + '/' + m[1] + '/' + m[3];
}

// After each (partial) postback of a report page: the last posting day and its figure from
// Label2, the total row's figures above the hub target marked, and on the inventory reports
// each figure of a day column opening its parts (and CEMs on the CEM report).
function loadpage2() {
    var fragment = byId('Label2').innerHTML, last = byId('lastDay'), grid = byId('GridView1');
    last.innerHTML = '';
    if (fragment != '') {
        var v = eval('({' + fragment + '})'), d = v.date;
        last.innerHTML = 'Last posting day ' + (+d.substr(4, 2)) + '/' + (+d.substr(6, 2)) + '/' + d.substr(0, 4) +
            ': ' + (byId('amount_qty') ? byId('amount_qty').innerHTML : 'Amount') + ' ' + v.amt.toLocaleString('en-US');
    }
    if (!grid) return;
    var target = +byId('hubTarget').value, rows = grid.rows, total = rows[rows.length - 1];
    for (var c = 1; c < total.cells.length; c++)
        if (target > 0 && +total.cells[c].innerHTML.replace(/,/g, '') > target) total.cells[c].className = 'over';
    if (!byId('no_type')) return;
    var views = { isOEM: 1, isPlant: 2, isOEMCEM: 3, isCEMOEM: 4, isCEMLOC: 5, isCEM: 6 }, view = 0;
    for (var id in views) if (byId(id) && byId(id).checked) view = views[id];
    for (var r = 1; r < rows.length - 1; r++)
        for (c = 1; c < rows[r].cells.length; c++) {
            var day = titleDate(rows[0].cells[c].innerHTML);
            if (day == '') continue;
            rows[r].cells[c].className = 'link';
            rows[r].cells[c].onclick = (function (key, day) {
                return function () { amountDetail(this, key, day, view); };
            })(rows[r].cells[0].innerHTML, day);
        }
}

function amountDetail(cell, key, day, view) {
    var args = { oem: key, datename: day, isQty: byId('no_type').selectedIndex == 1, isOEM: view };
    callService('getAmountDetail', args, function (parts) {
        if (!byId('isOEMCEM')) return showDetail(cell, parts);
        callService('getCEMDetail', args, function (cems) { showDetail(cell, parts + cems); });
    });
}

var loadpage = loadpage2;

// The amount or quantity label follows the list, with K when thousands are shown.
function amount_type_change() {
    var list = byId('no_type');
    byId('amount_qty').innerHTML = list.options[list.selectedIndex].text + (byId('K_UON').checked ? ' (K)' : '');
}

// Summary: shows only the rows of the OEM (column 0) or plant (column 1) clicked; a second
// click shows them all again.
function filterRows(cell, col) {
    var rows = cell.parentNode.parentNode.rows, text = cell.innerHTML, all = cell.getAttribute('data-on') == '1';
    for (var r = 2; r < rows.length; r++) {
        var own = rows[r].cells[col];
        rows[r].style.display = all || own.innerHTML == text || r == rows.length - 1 ? '' : 'none';
        own.setAttribute('data-on', all ? '' : '1');
    }
}
function goFilter(cell) { filterRows(cell, 0); }
function plantFilter(cell) { filterRows(cell, 1); }

// Summary: hides or shows the columns of a header group (1 hub in-out, 2 backlog, 3 aging).
function OpenUpSlide(cell, group) {
    var cols = { 1: [3, 5], 2: [6, 8], 3: [9, 16] }[group], rows = cell.parentNode.parentNode.rows;
    var hide = cell.innerHTML == '-';
    cell.innerHTML = hide ? '+' : '-';
    cell.previousSibling.style.display = hide ? 'none' : '';
    for (var r = 1; r < rows.length; r++)
        for (var c = cols[0]; c <= cols[1]; c++) {
            var td = rows[r].cells[r == 1 ? c - 3 : c];
            if (td) td.style.display = hide ? 'none' : '';
        }
}

// Summary: the parts behind a figure (3 hub in, 4 hub out, 6 backlog, 9-15 aging buckets).
function clickDetail(cell, column) {
    var row = cell.parentNode, last = row == row.parentNode.rows[row.parentNode.rows.length - 1];
    var oem = last ? '' : row.cells[0].innerHTML, plant = last ? '' : row.cells[1].innerHTML;
    var date = byId('summaryDate').value, done = function (html) { showDetail(cell, html); };
    if (column == 3 || column == 4)
        callService('getHubInOutPartsAmt', { datename: date, oem: oem, plant: plant, isHubIn: column == 3 }, done);
    else if (column == 6)
        callService('getFgPartsAmt', { datename: date, oem: oem, plant: plant }, done);
    else
        agingDetail(cell, date, oem, plant, column - 9);
}

// The aging buckets as days of age: over 12, 8, 6, 4 and 2 weeks, less than 2, and in transit.
var agingDays = [[84, 99999], [56, 83], [42, 55], [28, 41], [14, 27], [0, 13], [-1, -1]];
function agingDetail(cell, date, oem, plant, bucket) {
    callService('getAgingPartsAmt', { datename: date, oem: oem, plant: plant,
        startOV: agingDays[bucket][0], endOV: agingDays[bucket][1] }, function (html) { showDetail(cell, html); });
}

// Aging and over-sit pages: the table for the date, and the parts behind a figure clicked.
var dueDays = [[-99999, -29], [-28, -15], [-14, -1], [0, 7], [8, 14], [15, 21], [22, 28], [29, 99999], [-99999, 99999]];
function showStock(oversit) {
    var date = byId('agingDate').value, k = byId('inK').checked, site = byId('byPlant').checked;
    var args = oversit ? { datename: date, num: k ? 1000 : 1, siteOnly: site } : { datename: date, siteonly: site, isK: k };
    callService(oversit ? 'getOversit' : 'getAging', args, function (html) {
        byId('result').innerHTML = html;
        var t = byId('agingResult');
        if (!t) return;
        for (var r = 1; r < t.rows.length - (oversit ? 2 : 1); r++)
            for (var c = 2; c < t.rows[r].cells.length - (oversit ? 0 : 1); c++) {
                t.rows[r].cells[c].className += ' link';
                t.rows[r].cells[c].onclick = function () {
                    var cells = this.parentNode.cells, i = this.cellIndex - 2;
                    if (oversit)
                        callService('getOversitPartsAmt', { datename: date, oem: cells[0].innerHTML, plant: cells[1].innerHTML,
                            startOV: dueDays[i][0], endOV: dueDays[i][1], title: t.rows[0].cells[i + 2].innerHTML },
                            function (h) { showDetail(byId('result'), h); });
                    else
                        agingDetail(byId('result'), date, cells[0].innerHTML, cells[1].innerHTML, i);
                };
            }
    });
}
