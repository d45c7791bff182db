// QUAROREX page helpers: call the site's actions and show what they answer.
// Form fields of one name (checked boxes) go as one comma-joined value, as the actions read them.
function params(data) {
    var p = new URLSearchParams();
    if (data instanceof FormData) {
        data.forEach(function (v, k) { p.set(k, p.get(k) ? p.get(k) + ',' + v : v); });
    } else {
        for (var k in data || {}) p.append(k, data[k]);
    }
    return p;
}
function call(url, data) {
    return fetch(url, { method: 'POST', credentials: 'same-origin', body: params(data) })
        .then(function (r) { return r.text(); });
}
// The lists the actions answer are JavaScript object literals ({Rows:[...]}, [{id:..}]), not JSON.
function literal(text) { return text ? eval('(' + text + ')') : null; }
function rowsOf(text) { var o = literal(text); return o ? (o.Rows || o) : []; }
function esc(v) { return v == null ? '' : String(v).replace(/&/g, '&amp;').replace(/</g, '&lt;'); }
function flat(rows, depth, out) {
    out = out || [];
    rows.forEach(function (r) { r._depth = depth || 0; out.push(r); if (r.children) flat(r.children, r._depth + 1, out); });
    return out;
}
// Fills element id with a table of the rows' fields; link(row) gives the last cell.
function showTable(id, rows, cols, link) {
    var h = '<table class="grid"><tr>' + cols.map(function (c) { return '<th>' + c + '</th>'; }).join('') + '<th></th></tr>';
    flat(rows).forEach(function (r) {
        h += '<tr>' + cols.map(function (c, i) { return '<td>' + (i ? '' : '&nbsp;&nbsp;'.repeat(r._depth)) + esc(r[c]) + '</td>'; }).join('')
            + '<td>' + (link ? link(r) : '') + '</td></tr>';
    });
    document.getElementById(id).innerHTML = h + '</table>';
}
function loadTable(id, url, cols, link) {
    return call(url).then(function (t) { showTable(id, rowsOf(t), cols, link); });
}
// Posts to a JsonResult action and shows the returned Message; done(result) follows a success.
function post(url, data, done) {
    call(url, data).then(function (t) {
        var r = JSON.parse(t);
        document.getElementById('msg').textContent = r.Message;
        if (r.Success && done) done(r);
    });
}
// Posts a form to its action.
function saveForm(form, done) {
    post(form.action, new FormData(form), done);
    return false;
}
// Fills a <select> with the rows of a list action.
function fillSelect(select, url, selected) {
    return call(url).then(function (t) {
        flat(rowsOf(t)).forEach(function (r) {
            var o = new Option('\u00a0'.repeat(r._depth * 2) + (r.Name || r.text), r.ID || r.id);
            o.selected = selected && ((',' + selected + ',').indexOf(',' + o.value + ',') >= 0);
            select.add(o);
        });
    });
}
// Picker pages: the checked boxes' values and their text attributes.
function checked(name) {
    var boxes = Array.prototype.slice.call(document.querySelectorAll('input[name=' + name + ']:checked'));
    return { ids: boxes.map(function (b) { return b.value; }).join(','), names: boxes.map(function (b) { return b.getAttribute('text'); }).join(',') };
}
// Check boxes named name for the rows of a list action.
function fillChecks(div, url, name, selected) {
    return call(url).then(function (t) {
        div.innerHTML += flat(rowsOf(t)).map(function (r) {
            var on = (',' + selected + ',').indexOf(',' + r.ID + ',') >= 0 ? ' checked' : '';
            return '<label><input type="checkbox" name="' + name + '" value="' + r.ID + '"' + on + ' /> ' + esc(r.Name) + '</label>';
        }).join('');
    });
}
function edit(controller) {
    return function (r) { return '<a href="/' + controller + '/Update?ID=' + r.ID + '&type=edit">编辑</a>'; };
}
function back(controller) { return function () { location.href = '/' + controller + '/Index'; }; }
// Deletes by DelFlag: the action refuses while the record is in use, and the page shows why.
function remove(form, done) {
    form.DelFlag.value = 'true';
    saveForm(form, done);
    form.DelFlag.value = 'false';
}
// Picker pages hand the checked ids and names back to the page that opened them.
function pick(name) {
    var c = checked(name);
    document.getElementById('msg').textContent = c.ids + ' ' + c.names;
    if (window.opener && window.opener.picked) { window.opener.picked(c); window.close(); }
}
