#!/usr/bin/env bash
# Readies the machine for the program as its users have it: the zh_CN.UTF-8 locale (LANG=zh_CN.UTF-8 gives Mono the
# zh-CN culture and UTF-8 text) with a Chinese font (WenQuanYi Micro Hei), and a virtual PDF printer under CUPS made the default, so that printing puts its pages
# into a PDF file (cups-pdf: ~/PDF of the user who prints). Installs the Debian packages it needs when they are missing;
# cupsd is started directly (the service command is refused in these containers).
set -euo pipefail
need=()
for p in locales fonts-wqy-microhei cups printer-driver-cups-pdf; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends "${need[@]}" >/dev/null
fi
locale -a | grep -qx 'zh_CN.utf8' || localedef -i zh_CN -f UTF-8 zh_CN.UTF-8
if ! pgrep -x cupsd >/dev/null; then
  mkdir -p /run/cups
  cupsd
  for i in $(seq 30); do LC_ALL=C lpstat -r 2>/dev/null | grep -q 'is running' && break; sleep 1; done
fi
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
