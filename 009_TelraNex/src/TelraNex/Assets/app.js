// The page of the TelraNex windows. It posts actions to the app as JSON strings
// ({ action: ..., fields }) and the app calls the functions below.

function post(action, fields) {
  var message = Object.assign({ action: action }, fields || {});
  window.chrome.webview.postMessage(JSON.stringify(message));
}

function escapeHtml(value) {
  var div = document.createElement('div');
  div.textContent = value == null ? '' : String(value);
  return div.innerHTML.replace(/"/g, '&quot;');
}

// A small DOM helper over every element the selector matches.
function $dom(selector) {
  var nodes = Array.prototype.slice.call(document.querySelectorAll(selector));
  return {
    html: function (value) { nodes.forEach(function (n) { n.innerHTML = value; }); return this; },
    text: function (value) { nodes.forEach(function (n) { n.textContent = value; }); return this; },
    show: function () { nodes.forEach(function (n) { n.hidden = false; }); return this; },
    hide: function () { nodes.forEach(function (n) { n.hidden = true; }); return this; }
  };
}

document.addEventListener('click', function (e) {
  var action = e.target.getAttribute && e.target.getAttribute('data-action');
  if (action) post(action);
});

var appConfig = {};

function appInit(config) {
  appConfig = config || {};
  $dom('#splash').hide();
  $dom('#app').show();
  $vpn.updateState('disconnected');
  post('promo-check');
}

var IceSplash = {
  setState: function (state) { $dom('#splash .state').text('Loading ' + state + '...'); },
  error: function (message) { $dom('#splash .error').text(message); }
};

var $profile = {
  set: function (user) {
    user = user || {};
    $dom('#profile').text((user.email || '') + (user.plan ? ' (' + user.plan + ')' : ''));
  }
};

var $locations = {
  cities: [],
  setCities: function (result) {
    var list = (result && (result.body || result.cities)) || result || [];
    $locations.cities = Array.isArray(list) ? list : [];
    $dom('#locations').html($locations.cities.map(function (city) {
      return '<li>' + escapeHtml((city.country_name ? city.country_name + ', ' : '') + city.name) +
        ' <button onclick="$locations.connect(' + Number(city.id) + ')">Connect</button>' +
        ' <button onclick="$locations.toggleFavourite(' + Number(city.id) + ')">' + (city.favourite ? 'Unfavourite' : 'Favourite') + '</button></li>';
    }).join(''));
  },
  toggleFavourite: function (id) {
    post('fave-toggle', { location_id: id });
    $locations.cities.forEach(function (city) { if (Number(city.id) === id) city.favourite = !city.favourite; });
    $locations.setCities($locations.cities);
  },
  connect: function (id) {
    $vpn.showError('');
    post('vpn-connect-location', { provider: $vpn.provider(), location_id: id, protocol: document.getElementById('vpn-protocol').value || 'auto' });
  }
};

var $vpn = {
  provider: function () { return document.getElementById('vpn-provider').value; },
  updateState: function (state) {
    $dom('#vpn-state').text(state);
    var connected = state === 'connected', idle = state === 'disconnected';
    document.getElementById('vpn-connect').disabled = !idle;
    document.getElementById('vpn-disconnect').disabled = idle;
    if (!connected) $dom('#vpn-server').text('');
  },
  updateWorkingState: function (state) { $dom('#vpn-working').text('(' + state + ')'); },
  showError: function (message) { $dom('#vpn-error').text(message); },
  setConnectedServer: function (server) {
    $dom('#vpn-server').text((server.name ? server.name + ', ' : '') + server.country_name + ' ' + server.ip + ' ' + server.server + ' (' + server.protocol + ')');
  },
  quickConnect: function () {
    $vpn.showError('');
    post('vpn-quick-connect', { provider: $vpn.provider() });
  },
  iceShield: {
    threatsBlocked: function (count) { $dom('#iceshield-count').text(count); }
  }
};

var $iceShield = {
  setEnabled: function () { $dom('#iceshield-state').text('on'); },
  setDisabled: function () { $dom('#iceshield-state').text('off'); }
};

function showNotice(html) { $dom('#notice').html(html).show(); }

var $upgradeModal = {
  bandwidthLimit: function () { showNotice('You have used the free bandwidth of this period. Upgrade to Pro for unlimited data.'); },
  freeDeviceLimit: function () { showNotice('The free plan is already in use on another device. Upgrade to Pro to use more devices.'); }
};

var $promoModal = {
  receive: function (promo) {
    if (!promo) return;
    var link = promo.url ? ' <button onclick="post(\'open-url\', { url: ' + escapeHtml(JSON.stringify(promo.url)) + ' })">Open</button>' : '';
    showNotice('<strong>' + escapeHtml(promo.title || '') + '</strong> ' + escapeHtml(promo.message || promo.description || '') + link);
  }
};

var $settings = {
  labels: {
    AutoConnect: 'Connect on start', ProtFallback: 'Protocol fallback', KillSwitch: 'Kill switch',
    SplitEnabled: 'Split tunnelling', IceShield: 'IceShield', DnsLeak: 'DNS leak protection',
    IpLeak: 'IPv6 leak protection', PreventSleep: 'Prevent sleep while connected',
    SystemNotifications: 'System notifications', AutoUpdate: 'Automatic updates', StartOnBoot: 'Start on boot'
  },
  show: function (config) {
    $settings.update(config);
    $dom('#settings').show();
  },
  update: function (config) {
    appConfig = config || {};
    var app = appConfig.AppSettings || {};
    var rows = Object.keys($settings.labels).map(function (key) {
      return '<label><input type="checkbox" ' + (app[key] === '1' ? 'checked ' : '') +
        'onchange="$settings.set(\'AppSettings\', \'' + key + '\', this.checked ? \'1\' : \'0\')"> ' + $settings.labels[key] + '</label>';
    });
    rows.push('<label id="row-autoconnect-server">Server to connect on start (Fastest or a location id) <input value="' + escapeHtml(app.AutoConnectServer || 'Fastest') +
      '" onchange="$settings.set(\'AppSettings\', \'AutoConnectServer\', this.value)"></label>');
    $dom('#settings-rows').html(rows.join(''));
    $settings.renderTunnelApps();
    $settings.updateDependentRows();
  },
  set: function (section, key, value) { post('settings-update', { section: section, key: key, value: value }); },
  renderTunnelApps: function () {
    var apps = ((appConfig.TunnelApps || {}).Apps || '').split(';').filter(function (a) { return a.trim(); });
    $dom('#tunnel-apps').html(apps.map(function (exe) {
      return '<li>' + escapeHtml(exe) + ' <button onclick="post(\'settings-tunnel-remove\', { exe: ' + escapeHtml(JSON.stringify(exe)) + ' })">Remove</button></li>';
    }).join(''));
  },
  updateDependentRows: function () {
    var app = appConfig.AppSettings || {};
    var split = app.SplitEnabled === '1';
    document.getElementById('tunnel-add').disabled = !split;
    var server = document.getElementById('row-autoconnect-server');
    if (server) server.hidden = app.AutoConnect !== '1';
  }
};

var bandwidth = { down: 0, up: 0 };

function formatBytes(bytes) {
  var units = ['B', 'KB', 'MB', 'GB', 'TB'], i = 0;
  while (bytes >= 1024 && i < units.length - 1) { bytes /= 1024; i++; }
  return bytes.toFixed(i ? 1 : 0) + ' ' + units[i];
}

function bandwidthUpdate(downloadedDelta, uploadedDelta, downloadedTotal, uploadedTotal) {
  bandwidth = { down: downloadedTotal, up: uploadedTotal };
  renderBandwidthPanel();
}

function bandwidthReset() { bandwidth = { down: 0, up: 0 }; }

function renderBandwidthPanel() {
  $dom('#bandwidth').text('Downloaded ' + formatBytes(bandwidth.down) + ', uploaded ' + formatBytes(bandwidth.up));
}

var $login = {
  busy: function (message) { $dom('#login-error').text(''); $dom('#login-notice').text(message); },
  success: function () { $dom('#login-notice').text('Signed in.'); },
  error: function (message) { $dom('#login-notice').text(''); $dom('#login-error').text(message); },
  googleSuccess: function () { $login.success(); },
  googleError: function (message) { $login.error(message); }
};
