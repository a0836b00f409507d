#!/bin/bash
# Starts the site through start.sh, sends the page its requests with curl, checks the answers and the database,
# stops everything it started and prints "N passed, N failed".
cd "$(dirname "$0")/.."
export RUN_DIR=$(mktemp -d)
setsid ./start.sh > "$RUN_DIR/start.log" 2>&1 &
SITE=$!
trap 'kill -- -$SITE 2> /dev/null; wait' EXIT
PAGE="http://127.0.0.1:8080/Inventory/DataXML/importexportmacdata.aspx?StaffID=7&LangID=1"
for i in $(seq 300); do curl -sf "$PAGE" > /dev/null && break; sleep 1; done
curl -sf "$PAGE" > /dev/null || { tail -n 20 "$RUN_DIR"/*.log; exit 1; }

pass=0 fail=0
check() {
  if [ "$2" = "$3" ]; then pass=$((pass + 1)); else fail=$((fail + 1)); printf 'FAIL %s\n  got:  %s\n  want: %s\n' "$1" "$2" "$3"; fi
}
sql() { mariadb -S "$RUN_DIR/db.sock" -uroot pos -N -e "$1"; }
# get SESSION ACTION: the page's answer, in the session kept in the cookie file SESSION
get() { curl -s -b "$RUN_DIR/$1" -c "$RUN_DIR/$1" "$PAGE&action=$2"; }
upload() { printf "$2" > "$RUN_DIR/mac5.txt"; curl -s -b "$RUN_DIR/$1" -c "$RUN_DIR/$1" -F "file=@$RUN_DIR/mac5.txt" "$PAGE&action=upload"; }

# Batch lists for March 2026: only their own type, both ends of the range included.
sql "INSERT INTO documentbatch VALUES (1,1,0,'T-IN','2026-03-01','first day'), (2,1,0,'T-OUT','2026-04-01','after'),
  (3,1,1,'F-TR','2026-03-31 18:30','last day'), (4,2,2,'F-RQ','2026-03-15',''), (5,1,2,'F-RQ-OLD','2026-02-28','before')"
MARCH="d=1&m=3&y=2026&dt=31&mt=3&yt=2026"
check ExportTransfer "$(get c0 "ExportTransfer&$MARCH")" \
  '{"rows":[{"DocumentBatchID":1,"DocumentShopID":1,"BatchTypeName":null,"BatchDate":"03/01/2026","BatchNumber":"T-IN","BatchNote":"first day"}],"pager":1,"total":0,"records":1,"action":"btnExportTransfer"}'
check rdoFranchiseTranfer "$(get c0 "rdoFranchiseTranfer&$MARCH")" \
  '{"rows":[{"DocumentBatchID":3,"DocumentShopID":1,"BatchTypeName":null,"BatchDate":"03/31/2026","BatchNumber":"F-TR","BatchNote":"last day"}],"pager":1,"total":0,"records":1,"action":"btnExportFranchise"}'
check rdoFranchiseRequest "$(get c0 "rdoFranchiseRequest&$MARCH")" \
  '{"rows":[{"DocumentBatchID":4,"DocumentShopID":2,"BatchTypeName":null,"BatchDate":"03/15/2026","BatchNumber":"F-RQ","BatchNote":""}],"pager":1,"total":0,"records":1,"action":"btnExportFranchise"}'

# A MAC5 file of three items on two invoices: shown after upload and by macv in the same session, then imported.
GRID='{"rows":[{"id": "1", "invoiceno":"INV-1","vendorcode":"V01","docdate":"05/03/2026","shopid":"1","materialcode":"M100","qty":"1,200","priceperunit":"12.5","itemdiscount":"0","vattype":"1"},'\
'{"id": "2", "invoiceno":"INV-1","vendorcode":"V01","docdate":"05/03/2026","shopid":"1","materialcode":"M200","qty":"3","priceperunit":"99.99","itemdiscount":"5","vattype":"2"},'\
'{"id": "3", "invoiceno":"INV-2","vendorcode":"V02","docdate":"06/03/2026","shopid":"2","materialcode":"M100","qty":"10","priceperunit":"12.5","itemdiscount":"1","vattype":"1"}],"pager":"1", "total":0, "records":""}'
check upload "$(upload c1 'INV-1,V01,05/03/2026,1,M100,1200,12.5,0,1\nINV-1,V01,05/03/2026,1,M200,3,99.99,5,2\n\nINV-2,V02,06/03/2026,2,M100,10,12.5,1,1\n')" "$GRID"
check macv "$(get c1 macv)" "$GRID"
check import "$(get c1 import)" '{"import":"1", "msg":"2 documents imported"}'
check "imported documents" "$(sql "SELECT InvoiceNo, VendorCode, DocumentDate, ShopID, InputBy, MaterialCode, Amount, PricePerUnit, ItemDiscount, VATType
  FROM drodocument JOIN drodocumentdetail USING (DocumentID) ORDER BY InvoiceNo, MaterialCode")" \
  "$(printf 'INV-1\tV01\t2026-03-05\t1\t7\tM100\t1200.0000\t12.5000\t0.0000\t1\nINV-1\tV01\t2026-03-05\t1\t7\tM200\t3.0000\t99.9900\t5.0000\t2\nINV-2\tV02\t2026-03-06\t2\t7\tM100\t10.0000\t12.5000\t1.0000\t1')"

# A file whose second invoice has an unreadable date: nothing is written, and the reason is answered and logged.
upload c2 'INV-3,V03,07/03/2026,1,M100,1,1,0,1\nINV-4,V03,2026-03-07,1,M100,1,1,0,1\n' > /dev/null
check "import, bad date" "$(get c2 import)" '{"import":"0", "msg":"String was not recognized as a valid DateTime."}'
check "nothing written" "$(sql 'SELECT COUNT(*) FROM drodocument')" 2
check "error logged" "$(tail -n 1 src/LogFiles/ErrorLog_$(date +%Y%m%d).txt | cut -f 2-)" \
  "$(printf 'ImportExportMacData\tImportMacData\tString was not recognized as a valid DateTime.')"
check "upload, quote and backslash" "$(upload c4 'INV-"5\\,V05,07/03/2026,1,M1,1,1,0,1\n')" \
  '{"rows":[{"id": "1", "invoiceno":"INV-\"5\\","vendorcode":"V05","docdate":"07/03/2026","shopid":"1","materialcode":"M1","qty":"1","priceperunit":"1","itemdiscount":"0","vattype":"1"}],"pager":"1", "total":0, "records":""}'
check "macv, no file" "$(get c3 macv)" '{"rows":[],"pager":"1", "total":0, "records":""}'
# Each request gives its connection back: the pool keeps one, beside this check's own.
check "connections closed" "$(sql "SHOW STATUS LIKE 'Threads_connected'" | cut -f 2)" 2

echo "$pass passed, $fail failed"
[ "$fail" = 0 ]
